/*
 * Reads category files stored as .NET ResX resources, where each resource entry holds a Hashtable.
 * The entry keyed "001CategoryHeader" describes the category and every other entry describes one
 * symbol. ReadCategoryFile reads the file at CategoryPath, while ReadCategoryFileData and
 * ReadCategoryHeaderData read the bytes in CategoryFileData. All three copy header values into the
 * shared CategoryFileHeaderBase, and the first two rebuild SymbolsInCategory through
 * DecodeSymbolHash, which passes text fields through DecryptXamlData. Set the path or bytes, and
 * FileName, before calling a read method, since FileName is both checked and stamped onto each
 * decoded symbol.
 */
using NetToolKit;
using System;
using System.Collections;
using System.IO;
using System.Collections.ObjectModel;
using System.Resources;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Linq;

namespace SYROZA.SymbolFactory.API
{
    internal class BasicCategory
    {
        /// <summary>
        /// Updated field by field by every header read rather than replaced, so references held
        /// elsewhere see new values. Its Count stays 0 until a header entry decodes, which is what
        /// LoadBasicCategoryInfo tests.
        /// </summary>
        internal CategoryHeaderBase CategoryFileHeaderBase = new CategoryHeaderBase();
        internal string CategoryPath { get; set; }
        internal string FileName { get; set; }
        internal byte[] CategoryFileData { get; set; }
        /// <summary>
        /// Null until a symbol read runs; each symbol read swaps in a new collection, so handlers
        /// attached to the previous instance stop receiving changes.
        /// </summary>
        internal ObservableCollection<SymbolInformationDetails> SymbolsInCategory;        

        /// <summary>
        /// Returns -1 when the file is missing or FileName lacks the .CAT2 extension, otherwise 1
        /// unless an exception escapes. A non-zero symbolHandle keeps only the first entry whose
        /// SymbolHandle matches; with no match the collection ends empty and 1 is still returned.
        /// Zero loads every symbol entry.
        /// </summary>
        internal int ReadCategoryFile(Int64 symbolHandle = 0)
        {
            var returnValue = -1;

            // The extension test ignores case through ToUpper, so "Valves.cat2" passes while
            // "Valves.cat3" returns -1 before the collection is touched.
            if (File.Exists(CategoryPath) == false ||
                System.IO.Path.GetExtension(FileName).ToUpper() != ".CAT2")
            {
                return returnValue;
            }
            
            var resourceReader = new ResXResourceReader(CategoryPath);
            if (resourceReader == null)
                return returnValue;
            var resourceEnum = resourceReader.GetEnumerator();
            if (SymbolsInCategory != null)
            {
                SymbolsInCategory.Clear();
                SymbolsInCategory = null;
            }
            SymbolsInCategory = new ObservableCollection<SymbolInformationDetails>();
            while (resourceEnum.MoveNext())
            {
                var itemValue = (DictionaryEntry)resourceEnum.Current;
                // Reset for each entry; an entry without a SymbolHandle key keeps 0 and so can
                // never match the non-zero handle being searched for.
                Int64 SymHandle = 0;

                if (itemValue.Key.ToString() == "001CategoryHeader")
                {
                    var symCatHeader = new CategoryHeaderBase
                    {
                        ID = new char[4],
                        Description = new char[41],
                    };

                    // DecodeCatHeaderHash finishes before any field is copied, so a header holding
                    // a value of the wrong boxed type throws there and leaves
                    // CategoryFileHeaderBase unchanged; that failure is ignored.
                    try
                    {
                        symCatHeader = DecodeCatHeaderHash(itemValue.Value as Hashtable);
                        CategoryFileHeaderBase.Count = symCatHeader.Count;
                        CategoryFileHeaderBase.Description = symCatHeader.Description;
                        CategoryFileHeaderBase.ID = symCatHeader.ID;
                        CategoryFileHeaderBase.Version = symCatHeader.Version;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // A value that is not a Hashtable makes the handle branch throw on ContainsKey
                    // and report it below, while the load-all branch adds the default symbol
                    // DecodeSymbolHash returns for null.
                    try
                    {
                        if (symbolHandle != 0)
                        {
                            // Unboxing to Int64 needs a boxed long exactly; a boxed int throws
                            // InvalidCastException, which the catch below shows to the user.
                            if ((itemValue.Value as Hashtable).ContainsKey("SymbolHandle"))
                                SymHandle = (Int64)((itemValue.Value as Hashtable)["SymbolHandle"]);

                            if (symbolHandle == SymHandle)
                            {                                
                                SymbolsInCategory.Add(DecodeSymbolHash(itemValue.Value as Hashtable));
                                // Closed here because returning early skips the Close at the end
                                // of the method.
                                resourceReader.Close();
                                return 1;
                            }
                        }
                        else
                            SymbolsInCategory.Add(DecodeSymbolHash(itemValue.Value as Hashtable));
                    }
                    catch (Exception ex)
                    {
                        // Symbol failures are shown one entry at a time and reading continues, so
                        // a file with several bad entries raises several message boxes.
                        System.Windows.Forms.MessageBox.Show(ex.Message.ToString());                        
                    }
                }
            }

            resourceReader.Close();
            return 1;
        }        

        /// <summary>
        /// Same entry handling as ReadCategoryFile but over the bytes in CategoryFileData, so
        /// neither CategoryPath nor the file extension is checked; FileName is still copied onto
        /// each decoded symbol.
        /// </summary>
        internal int ReadCategoryFileData(Int64 symbolHandle = 0)
        {
            var returnValue = -1;

            if (SymbolsInCategory != null)
            {
                SymbolsInCategory.Clear();
                SymbolsInCategory = null;
            }
            var resourceReader = new ResXResourceReader(new MemoryStream(CategoryFileData));
            using (var memStream = new MemoryStream(CategoryFileData))
            {
                XDocument categoryFile = XDocument.Load(memStream);
            }

            if (resourceReader == null)
                return returnValue;
            // Any exception thrown from here on leaves SymbolsInCategory as this new, possibly
            // partial collection.
            SymbolsInCategory = new ObservableCollection<SymbolInformationDetails>();
            {
                var resourceEnum = resourceReader.GetEnumerator();
                while (resourceEnum.MoveNext())
                {
                    var itemValue = (DictionaryEntry)resourceEnum.Current;
                    Int64 SymHandle = 0;

                    if (itemValue.Key.ToString() == "001CategoryHeader")
                    {
                        var symCatHeader = new CategoryHeaderBase
                        {
                            ID = new char[4],
                            Description = new char[41],
                        };

                        try
                        {
                            symCatHeader = DecodeCatHeaderHash(itemValue.Value as Hashtable);
                            CategoryFileHeaderBase.Count = symCatHeader.Count;
                            CategoryFileHeaderBase.Description = symCatHeader.Description;
                            CategoryFileHeaderBase.ID = symCatHeader.ID;
                            CategoryFileHeaderBase.Version = symCatHeader.Version;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            if (symbolHandle != 0)
                            {
                                if ((itemValue.Value as Hashtable).ContainsKey("SymbolHandle"))
                                    SymHandle = (Int64)((itemValue.Value as Hashtable)["SymbolHandle"]);

                                if (symbolHandle == SymHandle)
                                {
                                    SymbolsInCategory.Add(DecodeSymbolHash(itemValue.Value as Hashtable));
                                    // Closed here because the early return skips the Close at the
                                    // end.
                                    resourceReader.Close();
                                    return 1;
                                }
                            }
                            else

                            SymbolsInCategory.Add(DecodeSymbolHash(itemValue.Value as Hashtable));
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message.ToString());
                        }
                    }
                }
            }
            resourceReader.Close();
            return 1;
        }

        /// <summary>
        /// Refreshes only CategoryFileHeaderBase from CategoryFileData; symbol entries are
        /// enumerated but skipped and SymbolsInCategory is left alone. Returns 1 whether or not a
        /// header entry was found, so callers test the header's Count instead.
        /// </summary>
        internal int ReadCategoryHeaderData()
        {
            var returnValue = -1;            
            var resourceReader = new ResXResourceReader(new MemoryStream(CategoryFileData));
            using (var memStream = new MemoryStream(CategoryFileData))
            {
                XDocument categoryFile = XDocument.Load(memStream);
            }

            if (resourceReader == null)
                return returnValue;
            var resourceEnum = resourceReader.GetEnumerator();
            while (resourceEnum.MoveNext())
            {
                var itemValue = (DictionaryEntry)resourceEnum.Current;
                if (itemValue.Key.ToString() == "001CategoryHeader")
                {
                    var symCatHeader = new CategoryHeaderBase
                    {
                        ID = new char[4],
                        Description = new char[41],
                    };

                    try
                    {
                        symCatHeader = DecodeCatHeaderHash(itemValue.Value as Hashtable);
                        CategoryFileHeaderBase.Count = symCatHeader.Count;
                        CategoryFileHeaderBase.Description = symCatHeader.Description;
                        CategoryFileHeaderBase.ID = symCatHeader.ID;
                        CategoryFileHeaderBase.Version = symCatHeader.Version;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            resourceReader.Close();
            return 1;
        }

        /// <summary>
        /// Copies only keys that are present, so absent ones keep the type's defaults, and a null
        /// table returns a default symbol without FileName set. SymbolType, SymbolIndex and
        /// SymbolHandle are unboxed, so they must be stored as byte, int and long exactly or
        /// InvalidCastException reaches the caller.
        /// </summary>
        private SymbolInformationDetails DecodeSymbolHash(Hashtable symbolHash)
        {
            var symbol = new SymbolInformationDetails();
            if (symbolHash == null)
                return symbol;

            if (symbolHash.ContainsKey("SymbolType") == true)
            {
                symbol.SymbolType = (byte)(symbolHash["SymbolType"]);
            }

            if (symbolHash.ContainsKey("SymbolIndex") == true)
            {
                symbol.SymbolIndexInCategory = (Int32)(symbolHash["SymbolIndex"]);
            }

            if (symbolHash.ContainsKey("SymbolHandle") == true)
            {
                symbol.SymbolHandle = (Int64)(symbolHash["SymbolHandle"]);
            }

            if (symbolHash.ContainsKey("Description") == true)
            {
                // A description that cannot be decrypted comes back null from DecryptXamlData,
                // leaving the symbol's description null.
                symbol.SymbolDescription = DecryptXamlData(symbolHash["Description"] as string);
            }

            symbol.FileName = FileName;

            if (symbolHash.ContainsKey("Data") == true)
            {
                // String data is turned into bytes through NetString, directly for type 5 and
                // after DecryptXamlData for any other type. Data already stored as a byte array is
                // used unchanged whatever the type.
                if (symbolHash["Data"].GetType().FullName.CompareTo("System.String") == 0)
                {
                    symbol.Data = NetString.StringToByteArray(symbolHash["Data"] as string);
                    if (symbol.SymbolType == 5)
                    {
                        symbol.Data = NetString.StringToByteArray(symbolHash["Data"] as string);  //Don't need to Decrypt XAML
                    }
                    else
                    {
                        symbol.Data = NetString.StringToByteArray(DecryptXamlData(symbolHash["Data"] as string));
                    }                    
                }
                else
                {
                    if (symbol.SymbolType == 5)
                    {
                        symbol.Data = symbolHash["Data"] as byte[];
                    }
                    else
                    {
                        symbol.Data = symbolHash["Data"] as byte[];
                    }                    
                }
            }


            if (symbolHash.ContainsKey("DataSize") == true)
            {
                // Convert.ToInt32 accepts any numeric box or numeric string, unlike the unboxing
                // casts above: "512" and a boxed long 512 both give 512.
                symbol.DataSize = System.Convert.ToInt32(symbolHash["DataSize"]);
            }

            return symbol;
        }        

        /// <summary>
        /// Returns null for null input and passes text starting with "&lt;?xml" or "&lt;Viewbox"
        /// through unchanged as plain markup. Anything else is taken as Base64 ciphertext and
        /// decrypted with RijndaelManaged using the 16-byte key and IV below and its default
        /// 128-bit block, CBC mode and PKCS7 padding.
        /// </summary>
        internal string DecryptXamlData(string data)
        {
            string returnString = null;
            if (data == null)
                return returnString;

            if (data.StartsWith("<?xml") == false && data.StartsWith("<Viewbox") == false)
            {
                RijndaelManaged aesm = new RijndaelManaged();
                //secret key (placeholder)
                byte[] commonKey = new byte[]
                            {0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
                //the IV used in the encrypting part (placeholder)
                byte[] IV = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                ICryptoTransform decryptor = aesm.CreateDecryptor(commonKey, IV);
                // Bad Base64 or a padding error lands in the catch and returns null, so callers
                // never see the exception.
                try
                {
                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(data));
                    CryptoStreamMode cm = CryptoStreamMode.Read;
                    CryptoStream cs = new CryptoStream(ms, decryptor, cm);
                    StreamReader sr = new StreamReader(cs);
                    // StreamReader decodes the plaintext as UTF-8 unless a byte-order mark
                    // indicates another encoding.
                    returnString = sr.ReadToEnd();
                    aesm.Clear();
                    ms.Close();
                    sr.Close();
                    cs.Close();
                }
                catch
                {
                    return returnString;
                }
            }
            else
            {
                returnString = data;
            }
            return returnString;
        }
        /// <summary>
        /// Copies only present keys; a null table yields null ID and Description and zero Version
        /// and Count. Version and Count must be a boxed byte and short exactly, and an ID or
        /// Description that is present but not a string throws NullReferenceException; the readers
        /// in this class swallow both failures.
        /// </summary>
        internal CategoryHeaderBase DecodeCatHeaderHash(Hashtable catHash)
        {
            var catHeader = new CategoryHeaderBase();
            if (catHash == null)
                return catHeader;

            if (catHash.ContainsKey("ID") == true)
                catHeader.ID = (catHash["ID"] as string).ToCharArray();

            if (catHash.ContainsKey("Version") == true)
                catHeader.Version = (byte)(catHash["Version"]);

            if (catHash.ContainsKey("Count") == true)
                catHeader.Count = (short)(catHash["Count"]);

            if (catHash.ContainsKey("Description") == true)
                catHeader.Description = (catHash["Description"] as string).ToCharArray();

            return catHeader;
        }
    }
}
