/*
 * Shows a license registration window or, with the /n switch, runs a license action without a
 * window; both paths use a ProxyManager obtained from ProxyMFactory. The constructor builds the
 * controls and fetches the manager. It ends the process with a message box when the crypto or
 * license setup fails. The Load handler configures remoting, shows or hides the EE/SE toggle based
 * on trial state, and fills the status box through baseString. Entering an activation key enables
 * Register, which hands the key to the manager and then refreshes the status text and the toggle.
 */
namespace com.renrador.jnbproxyGui {
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using com.renrador.jnbcore;
	using com.renrador.jnbproxy;
	using proxym = com.renrador.jnbproxy.proxym;

	public class RegistrationForm : System.Windows.Forms.Form {

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox registrationKey;
		private System.Windows.Forms.TextBox activationKey;
		private System.Windows.Forms.Button registerButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.TextBox registrationStatus;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.RadioButton eeRadioButton;
		private System.Windows.Forms.RadioButton seRadioButton;
		private Label toggleLabel;
		private Button purchaseButton;
		private Button requestKeyButton;

		/// <summary>
		/// Set in the constructor; every handler below calls it without a null check.
		/// </summary>
		private proxym.ProxyManager pm = null;

		/// <summary>
		/// Read only in RegistrationForm_Load, where true hides the EE/SE toggle even during a
		/// trial.
		/// </summary>
		private bool isAdapter;

		public RegistrationForm() {

			try {

				InitializeComponent();

				try {

				// A CryptographicException here, whether thrown directly or wrapped by the
				// factory's type initializer, is reported as missing access to the machine key
				// store, and the process exits.
				pm = proxym.ProxyMFactory.getInstance("PProxyManager");

				} catch (System.Security.Cryptography.CryptographicException) {

					string directory = System.Environment.SystemDirectory;
					// The root of the system directory gives the drive prefix for the folder named
					// in the message, e.g. C:\ for C:\Windows\system32.
					string drive = System.IO.Path.GetPathRoot(directory);

					System.Windows.Forms.MessageBox.Show("The RenraDorPro licensing mechanism failed.  Please make sure that your user account has read and write access on the folder " + drive + "Documents and Settings\\All Users\\Application Data\\Microsoft\\Crypto\\RSA\\MachineKeys", "Error");

					System.Environment.Exit(0);

				} catch (System.TypeInitializationException e) {

					// Only failures of the factory's static initializer are interpreted; any other
					// type's failure is rethrown.
					if (e.TypeName == "com.renrador.jnbproxy.proxym.ProxyMFactory") {

						// The crypto failure is checked two levels deep: the inner exception of
						// the initializer's inner exception.
						if (e.InnerException != null && e.InnerException.InnerException is System.Security.Cryptography.CryptographicException) {

							string directory = System.Environment.SystemDirectory;
							string drive = System.IO.Path.GetPathRoot(directory);

							System.Windows.Forms.MessageBox.Show("The RenraDorPro licensing mechanism failed.  Please make sure that your user account has read and write access on the folder " + drive + "Documents and Settings\\All Users\\Application Data\\Microsoft\\Crypto\\RSA\\MachineKeys", "Error");

							System.Environment.Exit(0);

						} else if (e.InnerException != null && e.InnerException is InvalidLicenseException) {

							// An InvalidLicenseException from the initializer is reported as no
							// trial license yet, which the message says needs a first run with
							// administrative rights.
							System.Windows.Forms.MessageBox.Show("You must first run this registration tool with adminstrative privileges in order to establish a valid 30-day trial license.", "Insufficient privilege");
							System.Environment.Exit(0);

						} else {

							throw e;

						}
					} else {
						throw e;
					}

				}

				// This read-only key is what requestKeyButton_Click later scans for its -dsk-,
				// -srv-, -x86- and -x64- markers.
				registrationKey.Text = pm.getRegistrationKey();
				

			} catch (Exception) {
				throw;
			}

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.registrationKey = new System.Windows.Forms.TextBox();
			this.activationKey = new System.Windows.Forms.TextBox();
			this.registerButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.registrationStatus = new System.Windows.Forms.TextBox();
			this.eeRadioButton = new System.Windows.Forms.RadioButton();
			this.seRadioButton = new System.Windows.Forms.RadioButton();
			this.toggleLabel = new System.Windows.Forms.Label();
			this.purchaseButton = new System.Windows.Forms.Button();
			this.requestKeyButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Registration key:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "Activation key:";
			// 
			// registrationKey
			// 
			this.registrationKey.Location = new System.Drawing.Point(104, 16);
			this.registrationKey.Name = "registrationKey";
			this.registrationKey.ReadOnly = true;
			this.registrationKey.Size = new System.Drawing.Size(408, 20);
			this.registrationKey.TabIndex = 2;
			// 
			// activationKey
			// 
			this.activationKey.Location = new System.Drawing.Point(104, 48);
			this.activationKey.Name = "activationKey";
			this.activationKey.Size = new System.Drawing.Size(408, 20);
			this.activationKey.TabIndex = 3;
			this.activationKey.TextChanged += new System.EventHandler(this.activationKey_TextChanged);
			// 
			// registerButton
			// 
			this.registerButton.Enabled = false;
			this.registerButton.Location = new System.Drawing.Point(544, 16);
			this.registerButton.Name = "registerButton";
			this.registerButton.Size = new System.Drawing.Size(75, 23);
			this.registerButton.TabIndex = 4;
			this.registerButton.Text = "&Register";
			this.registerButton.Click += new System.EventHandler(this.registerButton_Click);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(544, 48);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 5;
			this.okButton.Text = "&OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// registrationStatus
			// 
			this.registrationStatus.Location = new System.Drawing.Point(104, 88);
			this.registrationStatus.Multiline = true;
			this.registrationStatus.Name = "registrationStatus";
			this.registrationStatus.ReadOnly = true;
			this.registrationStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.registrationStatus.Size = new System.Drawing.Size(408, 195);
			this.registrationStatus.TabIndex = 7;
			// 
			// eeRadioButton
			// 
			this.eeRadioButton.AutoSize = true;
			this.eeRadioButton.Location = new System.Drawing.Point(547, 133);
			this.eeRadioButton.Name = "eeRadioButton";
			this.eeRadioButton.Size = new System.Drawing.Size(39, 17);
			this.eeRadioButton.TabIndex = 8;
			this.eeRadioButton.Text = "EE";
			this.eeRadioButton.CheckedChanged += new System.EventHandler(this.eeRadioButton_CheckedChanged);
			// 
			// seRadioButton
			// 
			this.seRadioButton.AutoSize = true;
			this.seRadioButton.Location = new System.Drawing.Point(547, 156);
			this.seRadioButton.Name = "seRadioButton";
			this.seRadioButton.Size = new System.Drawing.Size(39, 17);
			this.seRadioButton.TabIndex = 9;
			this.seRadioButton.Text = "SE";
			this.seRadioButton.CheckedChanged += new System.EventHandler(this.seRadioButton_CheckedChanged);
			// 
			// toggleLabel
			// 
			this.toggleLabel.AutoSize = true;
			this.toggleLabel.Location = new System.Drawing.Point(543, 89);
			this.toggleLabel.Name = "toggleLabel";
			this.toggleLabel.Size = new System.Drawing.Size(91, 39);
			this.toggleLabel.TabIndex = 10;
			this.toggleLabel.Text = "Toggle license\r\ntypes during\r\nevaluation period:";
			// 
			// purchaseButton
			// 
			this.purchaseButton.Location = new System.Drawing.Point(544, 189);
			this.purchaseButton.Name = "purchaseButton";
			this.purchaseButton.Size = new System.Drawing.Size(75, 37);
			this.purchaseButton.TabIndex = 11;
			this.purchaseButton.Text = "Purchase licenses";
			this.purchaseButton.UseVisualStyleBackColor = true;
			this.purchaseButton.Click += new System.EventHandler(this.purchaseButton_Click);
			// 
			// requestKeyButton
			// 
			this.requestKeyButton.Location = new System.Drawing.Point(544, 242);
			this.requestKeyButton.Name = "requestKeyButton";
			this.requestKeyButton.Size = new System.Drawing.Size(75, 37);
			this.requestKeyButton.TabIndex = 12;
			this.requestKeyButton.Text = "Request license key";
			this.requestKeyButton.UseVisualStyleBackColor = true;
			this.requestKeyButton.Click += new System.EventHandler(this.requestKeyButton_Click);
			// 
			// RegistrationForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(638, 307);
			this.ControlBox = false;
			this.Controls.Add(this.requestKeyButton);
			this.Controls.Add(this.purchaseButton);
			this.Controls.Add(this.toggleLabel);
			this.Controls.Add(this.seRadioButton);
			this.Controls.Add(this.eeRadioButton);
			this.Controls.Add(this.registrationStatus);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.registerButton);
			this.Controls.Add(this.activationKey);
			this.Controls.Add(this.registrationKey);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Name = "RegistrationForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Register RenraDorPro";
			this.Load += new System.EventHandler(this.RegistrationForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void RegistrationForm_Load(object sender, System.EventArgs e) {
			// Remoting is pointed at a local socket endpoint before any manager call in this
			// handler.
			BELTATRARemotingConfiguration.specifyRemotingConfiguration(JavaScheme.SOCKETS, "localhost", 8085);

			try {
				// Setting Checked below fires the CheckedChanged handlers, so loading the form
				// calls toggleEESE again with the current flavor. If neither isEE nor isSE holds,
				// both buttons stay unchecked.
				if (pm.isTrial() && ! isAdapter) {

					toggleLabel.Show();
					seRadioButton.Show();
					seRadioButton.Enabled = true;
					eeRadioButton.Show();
					eeRadioButton.Enabled = true;
					if (pm.isEE()) {
						eeRadioButton.Checked = true;
						seRadioButton.Checked = false;
					} else if (pm.isSE()) {
						eeRadioButton.Checked = false;
						seRadioButton.Checked = true;
					} else {
						eeRadioButton.Checked = false;
						seRadioButton.Checked = false;
					}
				} else {
					toggleLabel.Hide();
					seRadioButton.Hide();
					seRadioButton.Enabled = false;
					eeRadioButton.Hide();
					eeRadioButton.Enabled = false;
				}
				activationKey.Focus();
				registrationStatus.Text = baseString();
			} catch (System.Security.SecurityException) {

				// Any SecurityException from the manager calls above is treated as missing
				// privileges, and the form closes.
				MessageBox.Show("You need to have administrator or power user privileges to register this RenraDor product.", "Insufficient privileges");
				this.Close();

			}
		}

		/// <summary>
		/// Starts with the manager's info. When isTime holds, it adds a line break and, during a
		/// trial, the purchase instructions. Otherwise it appends the checkProxy verdict directly
		/// after the info.
		/// </summary>
		private string baseString() {

			string status = pm.getInfo();

			if (pm.isTime()) {

				status += "\r\n";

				if (pm.isTrial()) {

					status += "To register this RenraDor product, please send the registration key to RenraDor to receive an activation key.  You may do this when you purchase a license from RenraDor at www.vendor.example or sales@vendor.example, or you may do it after purchasing a license by sending e-mail to registration@vendor.example.";

				}

			} else {

				if (!pm.checkProxy()) {

					status += "invalid key";

				} else {

					status += "Thank you for registering this RenraDor product!";

				}
			}
			
			return status;

		}

		private void activationKey_TextChanged(object sender, System.EventArgs e) {
			// Register stays disabled while the box is empty, so this form never submits an empty
			// activation key.
			if (activationKey.Text != "") {
				registerButton.Enabled = true;
			} else {
				registerButton.Enabled = false;
			}
		}

		private void registerButton_Click(object sender, System.EventArgs e) {
			
			// The key is handed to the manager first; checkProxy, baseString and isTrial below
			// then read the manager's updated state.
			pm.setActivationKey(activationKey.Text);
			string registrationState;
			if (pm.checkProxy()) {
				registrationState = "Valid key";
			} else {
				registrationState = "Invalid key";
			}

			registrationStatus.Text = registrationState + "\r\n";
			registrationStatus.Text += this.baseString();

			// Same toggle logic as the Load handler, but without the isAdapter check.
			if (pm.isTrial()) {
				toggleLabel.Show();
				seRadioButton.Show();
				seRadioButton.Enabled = true;
				eeRadioButton.Show();
				eeRadioButton.Enabled = true;
				if (pm.isEE()) {
					eeRadioButton.Checked = true;
					seRadioButton.Checked = false;
				} else if (pm.isSE()) {
					eeRadioButton.Checked = false;
					seRadioButton.Checked = true;
				} else {
					eeRadioButton.Checked = false;
					seRadioButton.Checked = false;
				}
			} else {
				toggleLabel.Hide();
				seRadioButton.Hide();
				seRadioButton.Enabled = false;
				eeRadioButton.Hide();
				eeRadioButton.Enabled = false;
			}
		}


		[STAThread]
		private static void Main(string[] args) {

			// Switches are case-insensitive. /r applies only together with /n, and of /ee and /se
			// the last one wins, with EE as the default; e.g. /N /se /EE toggles to EE.
			bool nogui = false;
			bool ee = true;
			bool rollback = false;

			foreach (string arg in args) {

				if (arg.ToLower() == "/n") {
					nogui = true;
				}

				if (arg.ToLower() == "/ee") {
					ee = true;
				} else if (arg.ToLower() == "/se") {
					ee = false;
				}

				if (arg.ToLower() == "/r") {
					rollback = true;
				}

			}

			if (nogui) {

				if (rollback) {

					// Exceptions from rollback and toggleEESE are swallowed, so a headless run
					// reports nothing.
					proxym.ProxyManager pm = proxym.ProxyMFactory.getInstance("PProxyManager");

					try {
						pm.rollback();
					} catch (Exception) {}				

				} else {

					proxym.ProxyManager pm = proxym.ProxyMFactory.getInstance("PProxyManager");

					try {
						pm.toggleEESE(ee);
					} catch (Exception) {}

				}

			} else {

				// Without /n, the other switches have no effect.
				Application.Run(new RegistrationForm());

			}

		}


		private void okButton_Click(object sender, System.EventArgs e) {
			// Ends the message loop started by Application.Run in Main.
			Application.Exit();
		}

		private void eeRadioButton_CheckedChanged(object sender, System.EventArgs e) {

			// Only the button that became checked acts, so switching from SE to EE calls
			// toggleEESE once, not twice.
			if (eeRadioButton.Checked) {
				pm.toggleEESE(eeRadioButton.Checked);
			}

		}

		private void seRadioButton_CheckedChanged(object sender, System.EventArgs e) {

			if (seRadioButton.Checked) {
				// Both radio buttons share the form as container, so eeRadioButton.Checked is
				// false here and this requests SE.
				pm.toggleEESE(eeRadioButton.Checked);
			}

		}

		private void requestKeyButton_Click(object sender, EventArgs e) {
			string regKey = this.registrationKey.Text;

			string dsksrv = "";

			// Markers in the key choose query parameters; e.g. a key containing -dsk- and -x64-
			// adds dsksrv=dsk&targetplatform=x64&, and a key with no markers adds neither.
			if (regKey.IndexOf("-dsk-") != -1) {
				dsksrv = "dsksrv=dsk&";
			} else if (regKey.IndexOf("-srv-") != -1) {
				dsksrv = "dsksrv=srv&";
			}

			string platform = "";

			if (regKey.IndexOf("-x86-") != -1) {
				platform = "targetplatform=x86&";
			} else if (regKey.IndexOf("-x64-") != -1) {
				platform = "targetplatform=x64&";
			}

			// Opens the default browser on the request page with the flavor from the EE button (se
			// when unchecked) and the registration key unencoded.
			System.Diagnostics.Process.Start("http://www.vendor.example/swreg.htm?product=JNBPRO&version=4.1&" + dsksrv + platform + "flavor=" + (this.eeRadioButton.Checked ? "ee" : "se") + "&regkey=" + regKey);
		}

		private void purchaseButton_Click(object sender, EventArgs e) {
			// Opens the store page in the default browser.
			System.Diagnostics.Process.Start("http://www.vendor.example/jnbpro-store.htm");	
		}


	}
}
