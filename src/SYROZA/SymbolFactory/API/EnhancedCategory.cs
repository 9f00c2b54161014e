/*
 * Reads category files stored as XML, where one CategoryHeader element carries header attributes
 * and each Value element carries one symbol's attributes. Header reads fill
 * EnhancedCategoryFileHeader from CategoryFileData or the file at CategoryPath, and symbol reads
 * rebuild SymbolsInCategory from either source, optionally filtered by handle. Every symbol read
 * ends with the same pass that sends the Data of symbols other than types 5 and 7 through
 * DecryptXamlData. FileName is stamped onto each symbol as both file and source category name, so
 * set it before reading.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Linq;
using System;
using NetToolKit;

namespace SYROZA.SymbolFactory.API
{
    internal class EnhancedCategory
    {
        /// <summary>
        /// Stays null until a read finds exactly one CategoryHeader element; a later read that
        /// finds none keeps the earlier header.
        /// </summary>
        internal EnhancedCategoryHeader EnhancedCategoryFileHeader;
        internal string CategoryPath { get; set; }
        internal byte[] CategoryFileData { get; set; }
        internal string FileName { get; set; }
        internal ObservableCollection<SymbolInformationDetails> SymbolsInCategory;
        
        /// <summary>
        /// Returns 1 when parsing succeeds, even if no single header was found, and 0 when anything
        /// throws. That includes a CategoryHeader missing any of its five attributes or holding a
        /// non-numeric Count, Version or CategoryType.
        /// </summary>
        internal int ReadCategoryHeaderData()
        {            
            try
            {
				XDocument XmlDocument = null;
				using (MemoryStream memStream = new MemoryStream(CategoryFileData))
				{
					XmlDocument = XDocument.Load(memStream);
				}

				var categoriesList = (from d in XmlDocument.Descendants("CategoryHeader")
						 select new EnhancedCategoryHeader()
						 {
							 Description = d.Attribute("Description").Value.ToArray(),
							 Count = short.Parse(d.Attribute("Count").Value),
							 ID = d.Attribute("ID").Value.ToCharArray(),
							 Version = byte.Parse(d.Attribute("Version").Value),
							 CategoryType = short.Parse(d.Attribute("CategoryType").Value),                             
                         }).ToList();

                // Zero or several CategoryHeader elements count as no header, leaving
                // EnhancedCategoryFileHeader unchanged.
                if(categoriesList.Count == 1)
                {
                    EnhancedCategoryFileHeader = categoriesList[0];
                }                
                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Like ReadCategoryHeaderData but loads the XML from CategoryPath; a null FileName returns
        /// 1 without reading anything.
        /// </summary>
        internal int ReadCategoryHeader()
        {            
            try
            {                
                if(FileName == null)
                {
                    return 1;
                }
                // FileName gains ".cat3" unless it already ends in .cat3 or .cat4, ignoring case:
                // "Pumps" becomes "Pumps.cat3" and "Pumps.CAT4" stays. The change persists into
                // later symbol reads, yet the file is still loaded from CategoryPath.
                if(!(FileName.EndsWith(".cat3", StringComparison.OrdinalIgnoreCase)))
                {
                    if (!(FileName.EndsWith(".cat4", StringComparison.OrdinalIgnoreCase)))
                    {
                        FileName = FileName + ".cat3";
                    }                    
                }
				XDocument categoryFile = XDocument.Load(CategoryPath);
				var categoriesList = (from d in categoryFile.Descendants("CategoryHeader")
                                      select new EnhancedCategoryHeader()
                                      {
                                          Description = d.Attribute("Description").Value.ToArray(),
                                          Count = short.Parse(d.Attribute("Count").Value),
                                          ID = d.Attribute("ID").Value.ToCharArray(),
                                          Version = byte.Parse(d.Attribute("Version").Value),
                                          CategoryType = short.Parse(d.Attribute("CategoryType").Value),
                                      }).ToList();

                if (categoriesList.Count == 1)
                {
                    EnhancedCategoryFileHeader = categoriesList[0];
                }

                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns -1 for a null FileName, otherwise 1; load and parse failures are not caught and
        /// reach the caller. A positive symbolHandle keeps every Value element carrying that
        /// handle, not just the first, while zero or a negative handle keeps all.
        /// </summary>
        internal int ReadCategoryFile(Int64 symbolHandle = 0)
        {
            int returnValue = -1;
            if(FileName == null)
            {
                return returnValue;
            }
			
			XDocument categoryFile = XDocument.Load(CategoryPath);
			if (symbolHandle > 0)
            {
				// ToArray decodes every element before the handle filter applies, so one malformed
				// element fails the read even when another is requested. A missing attribute or
				// bad number or Base64 text throws before SymbolsInCategory is replaced.
				// Descriptions are Base64 of UTF-16 text, and Data is Base64-decoded for types 5,
				// 6 and 7 and converted through NetString otherwise.
				var symbolsinCategory = (from T in categoryFile.Descendants("Value")
										 select new SymbolInformationDetails
										 {
											 SymbolType = System.Convert.ToByte(T.Attribute("SymbolType").Value),
											 SymbolHandle = System.Convert.ToInt64(T.Attribute("SymbolHandle").Value),
											 SymbolIndexInCategory = System.Convert.ToInt32(T.Attribute("SymbolIndex").Value),
											 SymbolDescription = Encoding.Unicode.GetString(System.Convert.FromBase64String(T.Attribute("Description").Value)),
											 Data = ((T.Attribute("SymbolType").Value == "5") || (T.Attribute("SymbolType").Value == "6") ||
													 (T.Attribute("SymbolType").Value == "7")) ? System.Convert.FromBase64String(T.Attribute("Data").Value) : NetString.StringToByteArray(T.Attribute("Data").Value),
											 DataSize = System.Convert.ToInt32(T.Attribute("DataSize").Value),
											 FileName = FileName,
											 SourceCategoryName = FileName,
										 }).Where(x => x.SymbolHandle == symbolHandle).ToArray();
				SymbolsInCategory = new ObservableCollection<SymbolInformationDetails>(symbolsinCategory);
            }
            else
            {
				var symbolsinCategory = (from T in categoryFile.Descendants("Value")
										 select new SymbolInformationDetails
										 {
											 SymbolType = System.Convert.ToByte(T.Attribute("SymbolType").Value),
											 SymbolHandle = System.Convert.ToInt64(T.Attribute("SymbolHandle").Value),
											 SymbolIndexInCategory = System.Convert.ToInt32(T.Attribute("SymbolIndex").Value),
											 SymbolDescription = Encoding.Unicode.GetString(System.Convert.FromBase64String(T.Attribute("Description").Value)),
											 Data = ((T.Attribute("SymbolType").Value == "5") || (T.Attribute("SymbolType").Value == "6") ||
																 (T.Attribute("SymbolType").Value == "7")) ? System.Convert.FromBase64String(T.Attribute("Data").Value) : NetString.StringToByteArray(T.Attribute("Data").Value),
											 DataSize = System.Convert.ToInt32(T.Attribute("DataSize").Value),
											 FileName = FileName,
											 SourceCategoryName = FileName,
										 }).ToArray();
				SymbolsInCategory = new ObservableCollection<SymbolInformationDetails>(symbolsinCategory);
			}

			var count = SymbolsInCategory.Count();

			if (SymbolsInCategory != null)
			{
				// For types other than 5 and 7, Data is turned back into text, decrypted and
				// converted to bytes again, so type 6 gets both Base64 decoding and this step.
				// DecryptXamlData catches nothing, so one undecryptable entry throws out of the
				// loop, leaving earlier entries decrypted and later ones raw in the already
				// assigned collection.
				for (int n = 0; n < count; n++)
				{
					var sym = SymbolsInCategory[n];
					if (sym.SymbolType != 5 && sym.SymbolType !=7)
					{
						sym.Data = NetString.StringToByteArray(DecryptXamlData(NetString.ByteArrayToString(sym.Data)));
					}
					// Writing back through the indexer makes the ObservableCollection raise a
					// Replace notification for that position.
					SymbolsInCategory[n] = sym;
				}
			}

			return 1;
        }
        
        /// <summary>
        /// Same as ReadCategoryFile but parses CategoryFileData, has no FileName check, and returns
        /// 1 whenever it does not throw.
        /// </summary>
        internal int ReadCategoryFileData(Int64 symbolHandle = 0)
        {
			XDocument categoryFile = null;
			using (MemoryStream memStream = new MemoryStream(CategoryFileData))
			{
				categoryFile = XDocument.Load(memStream);
			}
			if (symbolHandle > 0)
            {
				var symbolsinCategory = (from T in categoryFile.Descendants("Value")
										 select new SymbolInformationDetails
										 {
											 SymbolType = System.Convert.ToByte(T.Attribute("SymbolType").Value),
											 SymbolHandle = System.Convert.ToInt64(T.Attribute("SymbolHandle").Value),
											 SymbolIndexInCategory = System.Convert.ToInt32(T.Attribute("SymbolIndex").Value),
											 SymbolDescription = Encoding.Unicode.GetString(System.Convert.FromBase64String(T.Attribute("Description").Value)),
											 Data = ((T.Attribute("SymbolType").Value == "5") || (T.Attribute("SymbolType").Value == "6") ||
																 (T.Attribute("SymbolType").Value == "7")) ? System.Convert.FromBase64String(T.Attribute("Data").Value) : NetString.StringToByteArray(T.Attribute("Data").Value),
											 DataSize = System.Convert.ToInt32(T.Attribute("DataSize").Value),
											 FileName = FileName,
											 SourceCategoryName = FileName,
										 }).Where(x => x.SymbolHandle == symbolHandle).ToArray();
				SymbolsInCategory = new ObservableCollection<SymbolInformationDetails>(symbolsinCategory);
			}
			else
			{
				var symbolsinCategory = (from T in categoryFile.Descendants("Value")
										 select new SymbolInformationDetails
										 {
											 SymbolType = System.Convert.ToByte(T.Attribute("SymbolType").Value),
											 SymbolHandle = System.Convert.ToInt64(T.Attribute("SymbolHandle").Value),
											 SymbolIndexInCategory = System.Convert.ToInt32(T.Attribute("SymbolIndex").Value),
											 SymbolDescription = Encoding.Unicode.GetString(System.Convert.FromBase64String(T.Attribute("Description").Value)),
											 Data = ((T.Attribute("SymbolType").Value == "5") || (T.Attribute("SymbolType").Value == "6") ||
																 (T.Attribute("SymbolType").Value == "7")) ? System.Convert.FromBase64String(T.Attribute("Data").Value) : NetString.StringToByteArray(T.Attribute("Data").Value),
											 DataSize = System.Convert.ToInt32(T.Attribute("DataSize").Value),
											 FileName = FileName,
											 SourceCategoryName = FileName,
										 }).ToArray();
				SymbolsInCategory = new ObservableCollection<SymbolInformationDetails>(symbolsinCategory);
			}
			var count = SymbolsInCategory.Count();

			if (SymbolsInCategory != null)
			{
				for (int n = 0; n < count; n++)
				{
					var sym = SymbolsInCategory[n];
					if (sym.SymbolType != 5 && sym.SymbolType != 7)
					{
						sym.Data = NetString.StringToByteArray(DecryptXamlData(NetString.ByteArrayToString(sym.Data))); 
					}
					SymbolsInCategory[n] = sym;
				}
			}
			return 1;
        }

        /// <summary>
        /// Returns null for null or empty text and passes through text beginning like XML, Viewbox,
        /// DOCTYPE or SVG markup. Anything else is treated as Base64 and decrypted with
        /// RijndaelManaged using the 16-byte key and IV below and its default CBC mode and PKCS7
        /// padding. Unlike BasicCategory's version, bad Base64 or padding errors propagate to the
        /// symbol readers.
        /// </summary>
        internal string DecryptXamlData(string data)
        {
            string returnString = null;
            if ((data == null) || (string.IsNullOrEmpty(data)))
                return returnString;

            if (data.StartsWith("<?xml") == false && data.StartsWith("<Viewbox") == false && 
                data.StartsWith("<!DOCTYPE")==false && data.StartsWith("<svg") == false)
            {
                RijndaelManaged aesm = new RijndaelManaged();
                //secret key (placeholder)
                byte[] commonKey = new byte[]
                            {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
                //the IV used in the encrypting part (placeholder)
                byte[] IV = new byte[]
                            { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                ICryptoTransform decryptor = aesm.CreateDecryptor(commonKey, IV);

                MemoryStream ms = new MemoryStream(Convert.FromBase64String(data));
                CryptoStreamMode cm = CryptoStreamMode.Read;
                CryptoStream cs = new CryptoStream(ms, decryptor, cm);
                StreamReader sr = new StreamReader(cs);
                // StreamReader decodes the plaintext as UTF-8 unless a byte-order mark indicates
                // another encoding.
                returnString = sr.ReadToEnd();
                aesm.Clear();
                ms.Close();
                sr.Close();
                cs.Close();
            }
            else
            {
                returnString = data;
            }
            
            return returnString;
        }

		/// <summary>
		/// Loads every symbol from CategoryFileData with no handle filter and runs the same
		/// decryption pass as the other symbol reads; returns 1 unless it throws.
		/// </summary>
		internal int ReadSymbolData()
		{
			XDocument XmlDocument = null;
			using (MemoryStream memStream = new MemoryStream(CategoryFileData))
			{
				XmlDocument = XDocument.Load(memStream);
			}
			var symbolsinCategory = (from T in XmlDocument.Descendants("Value")
									 select new SymbolInformationDetails
									 {
										 SymbolType = System.Convert.ToByte(T.Attribute("SymbolType").Value),
										 SymbolHandle = System.Convert.ToInt64(T.Attribute("SymbolHandle").Value),
										 SymbolIndexInCategory = System.Convert.ToInt32(T.Attribute("SymbolIndex").Value),
										 SymbolDescription = Encoding.Unicode.GetString(System.Convert.FromBase64String(T.Attribute("Description").Value)),
										 Data = ((T.Attribute("SymbolType").Value == "5") || (T.Attribute("SymbolType").Value == "6") ||
																 (T.Attribute("SymbolType").Value == "7")) ? System.Convert.FromBase64String(T.Attribute("Data").Value) : NetString.StringToByteArray(T.Attribute("Data").Value),
										 DataSize = System.Convert.ToInt32(T.Attribute("DataSize").Value),
										 FileName = FileName,
										 SourceCategoryName = FileName,
									 }).ToArray();
			SymbolsInCategory = new ObservableCollection<SymbolInformationDetails>(symbolsinCategory);
			var count = SymbolsInCategory.Count();
			if (SymbolsInCategory != null)
			{
				for (int n = 0; n < count; n++)
				{
					var sym = SymbolsInCategory[n];
					if (sym.SymbolType != 5 && sym.SymbolType !=7)
					{
						sym.Data = NetString.StringToByteArray(DecryptXamlData(NetString.ByteArrayToString(sym.Data)));
					}
					SymbolsInCategory[n] = sym;
				}
			}
			return 1;
		}
	}
}
