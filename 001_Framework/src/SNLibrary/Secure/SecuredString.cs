/*
 * Inspector-editable string stored in serialized form as XOR-masked, Base64-encoded text (_s)
 * together with its own random key (_k). Value and the implicit conversions decode and encode
 * through Decrypt and Encrypt.
 */
using System;
using Beebyte.Obfuscator;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Sirenix.OdinInspector;

namespace SNLibrary.Secure
{
	[System.Serializable]
	[InlineProperty]
	public class SecuredString
	{
		[SerializeField, HideInInspector]
		private string _s;

		[SerializeField, HideInInspector]
		private string _k;

		private static readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

		static int NextRandom(int minValue, int maxValue)
		{
			var bytes = new byte[4];
			_random.GetBytes(bytes);
			// Maps a random 32-bit value into [minValue, maxValue) by modulo, so maxValue must
			// exceed minValue. For example, (48, 128) gives 48 plus a remainder from 0 to 79.
			return minValue + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(maxValue - minValue));
		}

		public static string GenerateRandomKey(int length = 16)
		{
			var sb = new StringBuilder(length);
			char c;
			for (int i = 0; i < length; i++)
			{
				do
				{
					c = Convert.ToChar(NextRandom(48, 128));
				}
				while (! Regex.IsMatch(c.ToString(), "[A-Za-z0-9]"));
				sb.Append(c);
			}
			return sb.ToString();
		}

		public static string Decrypt(string str, string key)
		{
			try
			{
				var bytes = Convert.FromBase64String(str);
				return Xor(Encoding.UTF8.GetString(bytes), key);
			}
			catch (Exception)
			{
				// Malformed Base64 or a null input ends here, so an unset value reads back as an
				// empty string.
				return string.Empty;
			}
		}

		public static string Encrypt(string str, string key)
		{
			var bytes = Encoding.UTF8.GetBytes(Xor(str, key));
			return Convert.ToBase64String(bytes);
		}

		static string Xor(string str, string key)
		{
			var sb = string.Empty;

			for (int i = 0; i < str.Length; i++)
			{
				// The key repeats cyclically, and an empty key gives k = 0, which leaves the text
				// unchanged. For example, 'A' (65) with key char 'B' (66) gives code 3.
				int k = key != string.Empty ? char.ConvertToUtf32(key, i % key.Length) : 0;
				sb += char.ConvertFromUtf32(char.ConvertToUtf32(str, i) ^ k);
			}

			return sb;
		}

		public override string ToString()
		{
			return this.Value;
		}

		[HideLabel, LabelWidth(40), SuffixLabel("Value", true), InlineButton("SwitchShowEncrypted", "e")]
		[ShowInInspector]
		[InfoBox("View as encrypted", InfoMessageType.Info, VisibleIf = "_showEncrypted")]
		public string Value
		{
			get
			{
				return Decrypt(_s, _k);
			}
			set
			{
				// The key is created once and reused on every later set.
				if (string.IsNullOrEmpty(_k))
				{
					_k = GenerateRandomKey();
				}
				_s = Encrypt(value, _k);
			}
		}

		public static implicit operator string(SecuredString value)
		{
			if (value == null) return null;
			return Decrypt(value._s, value._k);
		}

		public static implicit operator SecuredString(string value)
		{
			// Each conversion from a plain string creates a fresh key.
			return new SecuredString { _k = GenerateRandomKey(), Value = value };
		}
	}
}
