/*
 * Creates, signs, stores and checks licence records. A creating constructor fills the fields, caps
 * the duration for negative (evaluation) levels, and signs the text from SignedText with an RSA
 * private key given as XML-serialised RSAParameters. WriteXmlFile stores each record as a Key
 * element under a NautilusKeys root, and the XmlNode constructor reads one back through ReadXml.
 * LevelOfLicence then verifies the signature with the public key and checks expiry, user or
 * machine name and forbidden names to return a level, or 0. Dates are written and parsed with one
 * fixed culture, so the signed date text comes out the same on any machine.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;
using Environment = System.Environment;


namespace ELDEREX
{
	public class LicenceKey
	{
		/// <summary>
		/// Set only by the XmlNode and creating constructors, so it is null after the parameterless
		/// one.
		/// </summary>
		private System.Globalization.CultureInfo culture;

		string CreatedBy;
		DateTime CreationDate ;
		string UserName;
		string MachineName;
		string UserEmail;
		int Level;
		DateTime LicenceLimitDate;
		string SignatureCrypted;
		List<string> lst_forbiddenNames;		// licence cannot be used to anyone of these names

		public LicenceKey()
		{
			lst_forbiddenNames = new List<string>();
		}

		public LicenceKey(XmlNode arg_XmlNode) : this()
		{
            culture = new System.Globalization.CultureInfo("ja-JP");
            ReadXml (arg_XmlNode) ;
		}

		/// <summary>
		/// Builds an unbound key: the "NoName" placeholder makes IsMachineBound false, so only the
		/// ToString text is signed.
		/// </summary>
		public LicenceKey(string arg_creator ,string arg_user, string arg_email, int arg_level, int days, string XML_PrivateKey) : this()
		{
            culture = new System.Globalization.CultureInfo("ja-JP");

            CreatedBy = arg_creator ;
			CreationDate = DateTime .UtcNow ;
			UserName = arg_user ;
			MachineName = "NoName";
			UserEmail = arg_email ;
			Level = arg_level ;
			// A negative level marks an evaluation key: user and email are overwritten and days
			// are capped. For example, level -2 with 60 days is capped first to 30 and then to 15,
			// while level -1 keeps at most 30.
			if (Level < 0)
			{
				UserName = "Evaluation";
				UserEmail = "Evaluation";
				if (Math.Abs(arg_level) >= 1)
				{
					days = Math.Min(30, days);
				}
				if (Math.Abs(arg_level) >= 2)
				{
					days = Math.Min(15, days);
				}
			}

			// Zero or negative days gives a key that is already expired when LevelOfLicence
			// compares against the current UTC time.
			LicenceLimitDate = CreationDate .AddDays (days );
			// Must run last, because the signed text is built from the fields set above.
			GenerateSignature (XML_PrivateKey );
		}

		/// <summary>
		/// Same as the other creating constructor, but a machine name that is not empty and not
		/// "NoName" (ignoring case) is added to the signed text.
		/// </summary>
		public LicenceKey(string arg_creator, string arg_user, string arg_machineName, string arg_email, int arg_level, int days, string XML_PrivateKey) : this()
		{
            culture = new System.Globalization.CultureInfo("ja-JP");

            CreatedBy = arg_creator;
			CreationDate = DateTime.UtcNow;
			UserName = arg_user;
			MachineName = arg_machineName;
			UserEmail = arg_email;
			Level = arg_level;
			if (Level < 0)
			{
				UserName = "Evaluation";
				UserEmail = "Evaluation";
				if (Math.Abs(arg_level) >= 1)
				{
					days = Math.Min(30, days);
				}
				if (Math.Abs(arg_level) >= 2)
				{
					days = Math.Min(15, days);
				}
			}

			LicenceLimitDate = CreationDate.AddDays (days);
			GenerateSignature (XML_PrivateKey);
		}

        /// <summary>
        /// Signs the UTF-8 bytes of SignedText with SHA-512 and PKCS#1 v1.5 padding, and stores the
        /// result as Base64 so it can be written as element text.
        /// </summary>
        private void GenerateSignature(string XML_PrivateKey)
        {
            StringReader sr = new StringReader(XML_PrivateKey);
            XmlSerializer xs = new XmlSerializer(typeof(RSAParameters));
            RSAParameters RsaKeyInfo = (RSAParameters)xs.Deserialize(sr);

            RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
            rsaCSP.ImportParameters(RsaKeyInfo);
            byte[] EncryptedBytes = rsaCSP.SignData(Encoding.UTF8.GetBytes(SignedText()), HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
            SignatureCrypted = Convert.ToBase64String(EncryptedBytes);
        }

        /// <summary>
        /// The signature is accepted on either the machine-bound text or the plain ToString text,
        /// but only a match on the former enables the machine check. For an unexpired key, a
        /// negative level returns its absolute value (-2 gives 2) with no user check. Otherwise the
        /// level is granted when the current user name matches ignoring case, or the current
        /// machine name matches case-sensitively.
        /// </summary>
        public int LevelOfLicence(string XML_KeyPublic)
        {
            int OK = 0;

            bool machineSigned = VerifySignature(XML_KeyPublic, SignedText());
            if (machineSigned || VerifySignature(XML_KeyPublic, this.ToString()))
            {
                if (LicenceLimitDate > DateTime.UtcNow)
                {
                    if (Level < 0)
                    {
                        OK = -Level;
                    }
                    else
                    {
                        if (string.Compare(Environment.UserName, UserName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            OK = Level;
                        }
                        if (machineSigned && IsMachineBound())
                        {
                            if (string.Compare(Environment.MachineName, MachineName) == 0)
                            {
                                OK = Level;
                            }
                        }
                    }
                    // Check that UserName or MachineName are not forbidden
                    foreach (string forbiddenName in lst_forbiddenNames)
                    {
                        // The stored MachineName is tested here but the current user name below;
                        // either match forces 0, evaluation keys included.
                        if (string.Compare(MachineName, forbiddenName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            OK = 0;
                        }
                        if (string.Compare(Environment.UserName, forbiddenName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            OK = 0;
                        }
                    }
                }
            }
            return OK;
        }

		public DateTime ExpirationDateOfLicence()
		{
			return this .LicenceLimitDate;
		}

		/// <summary>
		/// Checks the signature only, with no expiry or name test.
		/// </summary>
		public bool IsSignatureOK(string XML_KeyPublic)
		{
			return VerifySignature(XML_KeyPublic, SignedText()) || VerifySignature(XML_KeyPublic, this.ToString());
		}

		/// <summary>
		/// Both an empty name and the "NoName" placeholder mean the key is not tied to a machine.
		/// </summary>
		private bool IsMachineBound()
		{
			return !string.IsNullOrEmpty(MachineName) && string.Compare(MachineName, "NoName", StringComparison.OrdinalIgnoreCase) != 0;
		}

		/// <summary>
		/// ToString leaves MachineName out, so for bound keys it is appended here to bring it under
		/// the signature.
		/// </summary>
		private string SignedText()
		{
			string text = this.ToString();
			if (IsMachineBound())
			{
				text += "\nMachineName:" + MachineName;
			}
			return text;
		}

		/// <summary>
		/// Malformed public-key XML or stored Base64 makes this throw rather than return false.
		/// </summary>
		private bool VerifySignature(string XML_KeyPublic, string text)
		{
			RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider(2048);
            StringReader sr = new StringReader(XML_KeyPublic);
            XmlSerializer xs = new XmlSerializer(typeof(RSAParameters));
            RSAParameters RsaKeyInfo = (RSAParameters)xs.Deserialize(sr);
			rsaCSP.ImportParameters (RsaKeyInfo);
			byte [] bytes = Encoding.UTF8.GetBytes(text) ;
			byte [] signbytes = System.Convert.FromBase64String(SignatureCrypted);
			return rsaCSP .VerifyData(bytes, signbytes, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
		}

		/// <summary>
		/// This exact text is what gets signed, so changing any label, the field order or the date
		/// format makes existing signatures fail. CreationDate and UserEmail carry no colon after
		/// their label. The default date format with the culture matches the "G" text written to
		/// XML.
		/// </summary>
		public override string ToString()
		{
            return "CreatedBy:" + CreatedBy +
            "\nCreationDate" + CreationDate.ToString(culture) +
            "\nUserName:" + UserName +
            "\nUserEmail" + UserEmail +
            "\nLevel:" + Level.ToString() +
            "\nLicenceLimitDate:" + LicenceLimitDate.ToString(culture);
        }
        /// <summary>
        /// Static and independent of any key: builds a request string from the current user name
        /// and the level asked for.
        /// </summary>
        public static string ToStringForLicenceEmail(int levelAsked)
        {
            return "_UserName:" + Environment.UserName + "_Level:" + levelAsked.ToString() + "_";
        }
        /// <summary>
        /// A new file gets a UTF-8 declaration and a NautilusKeys root holding a comment and this
        /// Key. An existing file gets the Key appended under its root, which must be named
        /// NautilusKeys, or Element returns null. Both paths write the same child elements through
        /// WriteXml and GetXElement.
        /// </summary>
        public void WriteXmlFile(string arg_filename)
		{
			if (!System.IO.File.Exists(arg_filename))
			{
				XmlDocument xmlDoc = new XmlDocument();

				XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "no");
				xmlDoc.AppendChild(xmldecl);

				XmlNode root =  xmlDoc.CreateComment("Nautilus licence keys");
				XmlNode RootNode = xmlDoc.CreateElement  ("NautilusKeys");

				xmlDoc.AppendChild(RootNode);
				RootNode.AppendChild (root);

				WriteXml(xmlDoc, ref RootNode);
				xmlDoc.Save (arg_filename);
			}
			else
			{
				XDocument xmlDoc ;
				xmlDoc = XDocument.Load(arg_filename);

				xmlDoc.Element("NautilusKeys").Add(GetXElement());

				xmlDoc.Save (arg_filename);
			}
		}

		XElement GetXElement()
		{
			// "G" with the fixed culture drops fractional seconds, just as ToString does, so a key
			// read back reproduces the signed text.
			return (new XElement("Key",
										new XElement( "CreatedBy", CreatedBy ),
										new XElement( "CreationDate", CreationDate .ToString ("G", culture)),
										new XElement( "UserName", UserName ),
										new XElement( "MachineName", MachineName ),
										new XElement( "UserEmail", UserEmail ),
										new XElement( "Level", Level .ToString ()),
										new XElement( "LicenceLimitDate", LicenceLimitDate .ToString ("G", culture)),
										new XElement( "SignatureCrypted", SignatureCrypted )) );
		}

        /// <summary>
        /// Appends one Key element, with the same names and formats as GetXElement, as the last
        /// child of the root.
        /// </summary>
        void WriteXml(XmlDocument arg_xmlDocument, ref XmlNode arg_rootNode)
        {
            XmlNode node = arg_xmlDocument.CreateElement("Key");

            XmlNode CreatedBy_node = arg_xmlDocument.CreateElement("CreatedBy");
            CreatedBy_node.InnerText = CreatedBy;
            node.AppendChild(CreatedBy_node);

            XmlNode CreationDate_node = arg_xmlDocument.CreateElement("CreationDate");
            CreationDate_node.InnerText = CreationDate.ToString ("G", culture);
            node.AppendChild(CreationDate_node);
            
            XmlNode UserName_node = arg_xmlDocument.CreateElement("UserName");
            UserName_node.InnerText = UserName;
            node.AppendChild(UserName_node);
            
            XmlNode MachineName_node = arg_xmlDocument.CreateElement("MachineName");
            MachineName_node.InnerText = MachineName;
            node.AppendChild(MachineName_node);
            
            XmlNode UserEmail_node = arg_xmlDocument.CreateElement("UserEmail");
            UserEmail_node.InnerText = UserEmail;
            node.AppendChild(UserEmail_node);
            
            XmlNode Level_node = arg_xmlDocument.CreateElement("Level");
            Level_node.InnerText = Level.ToString ();
            node.AppendChild(Level_node);

            XmlNode LicenceLimitDate_node = arg_xmlDocument.CreateElement("LicenceLimitDate");
            LicenceLimitDate_node.InnerText = LicenceLimitDate.ToString ("G", culture);
            node.AppendChild(LicenceLimitDate_node);

            XmlNode SignatureCrypted_node = arg_xmlDocument.CreateElement("SignatureCrypted");
            SignatureCrypted_node.InnerText = SignatureCrypted;
            node.AppendChild(SignatureCrypted_node);

            arg_rootNode.AppendChild(node);
        }

		/// <summary>
		/// Only a node named Key (ignoring case) is read, and each child is matched by name
		/// ignoring case. Missing children leave their fields at default values: null strings,
		/// DateTime.MinValue and level 0. A date or level that does not parse throws.
		/// </summary>
		public void ReadXml(XmlNode arg_XmlNode)
		{
            if (arg_XmlNode.Name.Equals("KEY", StringComparison.InvariantCultureIgnoreCase))
			{
				foreach (XmlNode node in arg_XmlNode.ChildNodes)
				{
                    if (node.Name.Equals("CreatedBy", StringComparison.InvariantCultureIgnoreCase))
					{
                        CreatedBy = node.InnerText;
					}
                    if (node.Name.Equals("CreationDate", StringComparison.InvariantCultureIgnoreCase))
					{
                        // Parsed with the culture used when writing, so text in another date
                        // layout fails here or yields a different value that breaks the signature.
                        CreationDate = DateTime.Parse(node.InnerText, culture);
					}
                    if (node.Name.Equals("UserName", StringComparison.InvariantCultureIgnoreCase))
					{
                        UserName = node.InnerText;
					}
                    if (node.Name.Equals("MachineName", StringComparison.InvariantCultureIgnoreCase))
					{
                        MachineName = node.InnerText;
					}
                    if (node.Name.Equals("UserEmail", StringComparison.InvariantCultureIgnoreCase))
					{
                        UserEmail = node.InnerText;
					}
                    if (node.Name.Equals("Level", StringComparison.InvariantCultureIgnoreCase))
					{
                        Level = int.Parse (node.InnerText);
					}
                    if (node.Name.Equals("LicenceLimitDate", StringComparison.InvariantCultureIgnoreCase))
					{
                        LicenceLimitDate = DateTime.Parse(node.InnerText, culture);
					}
                    if (node.Name.Equals("SignatureCrypted", StringComparison.InvariantCultureIgnoreCase))
					{
                        SignatureCrypted = node.InnerText;
					}
				}
			}
		}
	}
}
