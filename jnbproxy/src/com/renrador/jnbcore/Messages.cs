#pragma warning disable 1591

using System;
using System.Reflection;
using System.Resources;

namespace com.renrador.jnbcore
{
	/// <summary>
	/// Internal holder of message keys and the lookup method; it has no instance state.
	/// </summary>
	internal class Messages
	{

		/// <summary>
		/// Private so that no instance is ever made; every member is reached through the type.
		/// </summary>
		private Messages()
		{
		}
        /// <summary>
        /// Each constant's value equals its own name, so passing JNBPROXY_16 to getMessage reads
        /// the resource entry whose key is "JNBPROXY_16".
        /// </summary>
        public const String JNBPROXY_1 = "JNBPROXY_1";
        public const String JNBPROXY_2 = "JNBPROXY_2";
        public const String JNBPROXY_3 = "JNBPROXY_3";
        public const String JNBPROXY_4 = "JNBPROXY_4";
        public const String JNBPROXY_5 = "JNBPROXY_5";
        public const String JNBPROXY_6 = "JNBPROXY_6";
        public const String JNBPROXY_7 = "JNBPROXY_7";
        public const String JNBPROXY_8 = "JNBPROXY_8";
        public const String JNBPROXY_9 = "JNBPROXY_9";
        public const String JNBPROXY_10 = "JNBPROXY_10";
        public const String JNBPROXY_11 = "JNBPROXY_11";
        public const String JNBPROXY_12 = "JNBPROXY_12";
        public const String JNBPROXY_13 = "JNBPROXY_13";
        public const String JNBPROXY_14 = "JNBPROXY_14";
        public const String JNBPROXY_15 = "JNBPROXY_15";
        public const String JNBPROXY_16 = "JNBPROXY_16";
        public const String JNBPROXY_17 = "JNBPROXY_17";
        public const String JNBPROXY_18 = "JNBPROXY_18";
        public const String JNBPROXY_19 = "JNBPROXY_19";
        public const String JNBPROXY_20 = "JNBPROXY_20";
        public const String JNBPROXY_21 = "JNBPROXY_21";
        public const String JNBPROXY_22 = "JNBPROXY_22";
        public const String JNBPROXY_23 = "JNBPROXY_23";
        public const String JNBPROXY_24 = "JNBPROXY_24";
        public const String JNBPROXY_25 = "JNBPROXY_25";
        public const String JNBPROXY_26 = "JNBPROXY_26";
        public const String JNBPROXY_27 = "JNBPROXY_27";
        public const String JNBPROXY_28 = "JNBPROXY_28";
        public const String JNBPROXY_29 = "JNBPROXY_29";
        public const String JNBPROXY_30 = "JNBPROXY_30";
        public const String JNBPROXY_31 = "JNBPROXY_31";
        public const String JNBPROXY_32 = "JNBPROXY_32";
        public const String JNBPROXY_33 = "JNBPROXY_33";
        public const String JNBPROXY_34 = "JNBPROXY_34";
        public const String JNBPROXY_35 = "JNBPROXY_35";
        public const String JNBPROXY_36 = "JNBPROXY_36";
        public const String JNBPROXY_37 = "JNBPROXY_37";
        public const String JNBPROXY_38 = "JNBPROXY_38";
        public const String JNBPROXY_39 = "JNBPROXY_39";
        public const String JNBPROXY_40 = "JNBPROXY_40";
        public const String JNBPROXY_41 = "JNBPROXY_41";
        public const String JNBPROXY_42 = "JNBPROXY_42";
        public const String JNBPROXY_43 = "JNBPROXY_43";
        public const String JNBPROXY_44 = "JNBPROXY_44";
        public const String JNBPROXY_45 = "JNBPROXY_45";
        public const String JNBPROXY_46 = "JNBPROXY_46";
        public const String JNBPROXY_47 = "JNBPROXY_47";
        public const String JNBPROXY_48 = "JNBPROXY_48";
        public const String JNBPROXY_49 = "JNBPROXY_49";
        public const String JNBPROXY_50 = "JNBPROXY_50";
        public const String JNBPROXY_51 = "JNBPROXY_51";
        public const String JNBPROXY_52 = "JNBPROXY_52";
        public const String JNBPROXY_53 = "JNBPROXY_53";
        public const String JNBPROXY_54 = "JNBPROXY_54";
        public const String JNBPROXY_55 = "JNBPROXY_55";
        public const String JNBPROXY_56 = "JNBPROXY_56";
        public const String JNBPROXY_57 = "JNBPROXY_57";
        public const String JNBPROXY_58 = "JNBPROXY_58";
        public const String JNBPROXY_59 = "JNBPROXY_59";
        public const String JNBPROXY_60 = "JNBPROXY_60";
        public const String JNBPROXY_61 = "JNBPROXY_61";
        public const String JNBPROXY_62 = "JNBPROXY_62";

        /// <summary>
        /// Created once, when the class is first used. The base name must match the manifest name
        /// of the embedded .resources file in the assembly that holds this class. If that file is
        /// missing, the failure shows up at the first GetString call, not here.
        /// </summary>
        private static ResourceManager messages = 
            new ResourceManager("jnbproxy.jnbproxyMessages", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Returns the text for the current UI culture, falling back to the neutral resources. An
        /// unknown key gives null rather than an exception, and a null messageName throws
        /// ArgumentNullException.
        /// </summary>
        public static String getMessage(String messageName)
        {
            return messages.GetString(messageName);
        }

    }
}

#pragma warning restore 1591
