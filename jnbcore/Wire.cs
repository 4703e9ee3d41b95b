namespace com.renrador.jnbcore {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;

	/// <summary>
	/// The wire protocol's codec: TAB-separated escaped tokens and value tokens.
	/// </summary>
	internal static class Wire {
		static readonly CultureInfo inv = CultureInfo.InvariantCulture;

		internal static string join(List<string> tokens) {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < tokens.Count; i++) {
				if (i > 0) sb.Append('\t');
				foreach (char c in tokens[i] ?? "") {
					if (c == '\\') sb.Append("\\\\");
					else if (c == '\t') sb.Append("\\t");
					else if (c == '\n') sb.Append("\\n");
					else if (c == '\r') sb.Append("\\r");
					else sb.Append(c);
				}
			}
			return sb.ToString();
		}

		internal static string[] split(string line, int min) {
			List<string> r = new List<string>();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < line.Length; i++) {
				char c = line[i];
				if (c == '\t') { r.Add(sb.ToString()); sb.Length = 0; }
				else if (c == '\\' && i + 1 < line.Length) {
					c = line[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else sb.Append(c);
			}
			r.Add(sb.ToString());
			while (r.Count < min) r.Add("");
			return r.ToArray();
		}

		/// Appends v's value token(s); objOf gives the "o" token of an object that is no primitive, string or array.
		internal static void encode(object v, List<string> toks, Func<object, string> objOf) {
			if (v == null) toks.Add("n");
			else if (v is string) toks.Add("s" + v);
			else if (v is bool) toks.Add((bool)v ? "z1" : "z0");
			else if (v is int) toks.Add("i" + ((int)v).ToString(inv));
			else if (v is long) toks.Add("j" + ((long)v).ToString(inv));
			else if (v is double) toks.Add("d" + ((double)v).ToString("R", inv));
			else if (v is float) toks.Add("f" + ((float)v).ToString("R", inv));
			else if (v is short) toks.Add("h" + ((short)v).ToString(inv));
			else if (v is byte || v is sbyte) toks.Add("b" + Convert.ToString(v, inv));
			else if (v is char) toks.Add("c" + v);
			else if (v is Array) {
				Array a = (Array)v;
				toks.Add("a" + a.Length);
				foreach (object e in a) encode(e, toks, objOf);
			}
			else toks.Add(objOf(v));
		}

		/// Reads the value at toks[i], moving i past it; objFor turns an "o" token's "id:class" into an object.
		internal static object decode(string[] toks, ref int i, Func<string, object> objFor) {
			string t = toks[i++];
			string s = t.Length > 0 ? t.Substring(1) : "";
			switch (t.Length > 0 ? t[0] : 'n') {
				case 's': return s;
				case 'z': return s == "1";
				case 'i': return int.Parse(s, inv);
				case 'j': return long.Parse(s, inv);
				case 'd': return double.Parse(s, NumberStyles.Float, inv);
				case 'f': return float.Parse(s, NumberStyles.Float, inv);
				case 'h': return short.Parse(s, inv);
				case 'b': int b = int.Parse(s, inv); return b < 128 ? (object)(sbyte)b : (byte)b;
				case 'c': return s[0];
				case 'o': return objFor(s);
				case 'a':
					object[] a = new object[int.Parse(s, inv)];
					for (int k = 0; k < a.Length; k++) a[k] = decode(toks, ref i, objFor);
					return a;
				default: return null;
			}
		}

		/// Converts a decoded value to type t (arrays element by element, numbers with Convert).
		internal static object convert(object v, Type t) {
			if (v == null || t == null) return v;
			if (t.IsByRef) t = t.GetElementType();
			if (v is BELTATRAObjID) return ObjectWrapper.proxyFor((BELTATRAObjID)v, t);
			object[] a = v as object[];
			if (a != null && t.IsArray) {
				Type et = t.GetElementType();
				Array r = Array.CreateInstance(et, a.Length);
				for (int k = 0; k < a.Length; k++) r.SetValue(convert(a[k], et), k);
				return r;
			}
			if (t.IsInstanceOfType(v)) return v;
			if (t.IsEnum) return Enum.ToObject(t, v);
			return Convert.ChangeType(v, t, inv);
		}
	}
}
