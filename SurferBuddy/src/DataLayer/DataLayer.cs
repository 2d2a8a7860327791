/*
 * Defines serializable records for parts, stock boxes, stock locations, labels, sources, companies
 * and contacts, each with a typed list class. StaticAccessorMethods saves and loads each list as a
 * SOAP XML file. Every public save overload hands its list and a LinkedListTypes tag to
 * saveLinkedListToSoapXML, which picks the file name and the cast from that tag. Every load method
 * calls loadLinkedListFromSoapXML with its tag and turns a null result into an empty list. The
 * file names are bare, so all lists are read from and written to the process's current working
 * directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Windows.Forms;
using System.Drawing;

namespace SurferBuddy.DataLayer
{
    #region LinkedList Classes
    /// <summary>
    /// Each list class only names a List of one record type; the load methods tell the files apart
    /// by casting to these classes.
    /// </summary>
    [Serializable]
    class LinkedListPartInformationData : System.Collections.Generic.List<PartInformationData>
    {
    }

    [Serializable]
    class LinkedListStockBoxConfigurationData : System.Collections.Generic.List<StockBoxConfigurationData>
    {
    }

    [Serializable]
    class LinkedListStockLocationData : System.Collections.Generic.List<StockLocationData>
    {
    }

    [Serializable]
    class LinkedListStockBoxData : System.Collections.Generic.List<StockBoxData>
    {
    }

    [Serializable]
    class LinkedListSourceData : System.Collections.Generic.List<SourceData>
    {
    }

    [Serializable]
    class LinkedListPhoneNumberData : System.Collections.Generic.List<PhoneNumberData>
    {
    }

    [Serializable]
    class LinkedListCompanyData : System.Collections.Generic.List<CompanyData>
    {
    }

    [Serializable]
    class LinkedListContactData : System.Collections.Generic.List<ContactData>
    {
    }

    /// <summary>
    /// Holds plain strings, used for reference URLs on parts and for source URLs.
    /// </summary>
    [Serializable]
    class LinkedListUri : System.Collections.Generic.List<String>
    {
    }
    #endregion
    #region Data Classes
    /// <summary>
    /// Part record. ToString needs both PartNumber and Description to be non-empty, otherwise it
    /// returns a fixed placeholder text.
    /// </summary>
    [Serializable]
    class PartInformationData
    {
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(PartNumber)
                && !string.IsNullOrEmpty(Description))
            {
                // Left-aligns the part number in 10 characters and the description in 40. So P1
                // with Bolt yields P1, eight spaces, a separating space, then Bolt padded to 40
                // characters; longer values are not cut.
                return string.Format("{0,-10} {1,-40}", PartNumber, Description);
            }
            else return "Not Enough Info";
        }
        
        public string Description = null;
        public string PartNumber = null;
        /// <summary>
        /// Both arrays start with five null slots, which callers fill themselves, so readers must
        /// expect null entries.
        /// </summary>
        public StockBoxConfigurationData[] StockLocation = new StockBoxConfigurationData[5];
        public SourceData[] Source = new SourceData[5];
        public LinkedListUri ReferenceUrls = new LinkedListUri();
        public String partType = null;
        public string MasterFolderPath = null;
        /// <summary>
        /// Starts as a blank 16 by 16 bitmap, so a new part always has an image to show.
        /// </summary>
        public System.Drawing.Bitmap pictureOfPart = new System.Drawing.Bitmap(16, 16);

    }

    /// <summary>
    /// Ties one stock location to the box kept there and the label printed for it.
    /// </summary>
    [Serializable]
    class StockBoxConfigurationData
    {
        public StockLocationData StockingLocation;
        public StockBoxData RelatedStockBox;
        public StockLabelData Label;
    }

    [Serializable]
    class StockLocationData
    {
        public string Facility;
        public string Room;
        public string Isle;
        public string Shelf;
        public string Bin;
    }

    [Serializable]
    class StockBoxData
    {
        public bool standardSystem;
        public string Style;
        public string partNumber;//the part number that is inside this box
        //Depth,Width,Height
        public double Width, Depth, Height;
        public StockLabelData Labels;
        /// <summary>
        /// Prints the dimensions in Depth, Width, Height order, followed by the part number.
        /// </summary>
        public override string ToString()
        {
            try
            {
                return string.Format("Depth = {0}, Width = {1}, Height = {2}, Part Number = {3}", Depth, Width, Height, partNumber);
            }catch
            {
                return "not enough info";
            }
        }
    }
    /// <summary>
    /// Barcode and value settings are kept as strings rather than parsed numbers, while sizes,
    /// positions and rotation are ints.
    /// </summary>
    [Serializable]
    class StockLabelData
    {
        public string Printer, Labeltype, SpoolType;
        public int Width, Height;
        public string Description;
        public Font DescriptionFont;
        public int DescriptionX, DescriptionY;

        public Color BackGroundColor;
        public Color ForeColor;
        public string Iconshape;
        public Color IconColor;

        public int BarcodeBoxWidth;
        public int BarcodeBoxHeight;
        public int BarcodeRotation;
        public String BarcodeFormat;
        public String PixelFormat;
        public String MinBarCell;
        public String Padding;
        public String WidthAdjust;
        public String BarcodeHeight;

        public String valueGap;
        public String valueVisible;
        public String valueAuto;
        public Font ValueFont;

        public int PictureWidth, PictureHeight;
        public int PictureX, PictureY;
        public System.Drawing.Bitmap pictureOfPart;
    }
    /// <summary>
    /// Every field starts with default text rather than null, so a new source shows filled-in
    /// values before anything is entered.
    /// </summary>
    [Serializable]
    class SourceData
    {
        public string Manufacturer_Name = "Dravavia Engineering";
        public string MfgPartNumber = "N/A";
        public string Distributor_name = "Dravavia Engineering";
        public string DistPartNumber = "N/A";
        public string EAN = "N/A";
        public string UPC = "N/A";
        public LinkedListUri Urls = new LinkedListUri();
    }
    /// <summary>
    /// Contacts and Urls start as null, unlike the lists in PartInformationData and SourceData, so
    /// callers must create them before adding to them.
    /// </summary>
    [Serializable]
    class CompanyData
    {
        public string Name;
        public string StreetAddress;
        public string City;
        public string State;
        public string ZipCode;
        public string Country;
        public LinkedListContactData Contacts;
        public LinkedListUri Urls;
    }

    [Serializable]
    class ContactData
    {
        public string FirstName;
        public string LastName;
        public string MiddleName;
        public string jobTitle;
        public string Business;
        public string[] emails;
        /// <summary>
        /// Starts with four empty phone number slots; emails starts as null.
        /// </summary>
        public PhoneNumberData[] PhoneNumbers = new PhoneNumberData[4];
        public Bitmap Picture;
    }

    [Serializable]
    class PhoneNumberData
    {
        public string CountryCode;
        public string PhoneNumber;
        public string extension;
        public string PhoneType;
    }
    #endregion

    class StaticAccessorMethods
    {
        /// <summary>
        /// Both fields start at the same default root, and InitializeDatabase changes neither.
        /// </summary>
        public static string DefaultMasterDatabasePath = @"Y:\Master Components";
        public static string MasterRootDirectory = @"Y:\Master Components";

        /// <summary>
        /// Takes the root path from the SurferBuddy registry settings and falls back in turn to the
        /// two fixed folders, creating the last one when none of them exists. A missing setting
        /// fails the first Exists test, because Directory.Exists returns false for null. The chosen
        /// path is kept only in a local variable.
        /// </summary>
        public static void InitializeDatabase()
        {
            string rootRACompsPath = RegSettings.SurferBuddy["MasterRootDirectory"];
            string lastPartViewed = RegSettings.SurferBuddy["LastPartViewed"];
            if(System.IO.Directory.Exists(rootRACompsPath) == false)
            {
                rootRACompsPath = @"Y:\Master Components";
            }
            if(System.IO.Directory.Exists(rootRACompsPath) == false)
            {
                rootRACompsPath = @"C:\Master Components";
            }
            if(System.IO.Directory.Exists(rootRACompsPath) == false)
            {
                System.IO.Directory.CreateDirectory(rootRACompsPath);
            }
        }
        /// <summary>
        /// Returns true when the folder exists afterwards. A path containing .xml anywhere is first
        /// cut to its parent folder, so a bare file name such as stockbox.xml resolves to the
        /// current working directory, which already exists. Any exception, including one from a
        /// null path, returns false.
        /// </summary>
        public static bool makeSurePathExistsOrCreateIt(string absolutePath)
        {
            try
            {
                if(absolutePath.Contains(".xml"))
                {//pull out the directory only
                    absolutePath = System.IO.Directory.GetParent(absolutePath).FullName;
                }
                if(System.IO.Directory.Exists(absolutePath))
                {
                    return true;
                }
                else
                {
                    System.IO.Directory.CreateDirectory(absolutePath);
                    return System.IO.Directory.Exists(absolutePath);
                }
            }
            catch (Exception ex)
            {
                string errorString = "Help Link = {0}\n Inner Exception = {1}\n Message = {2}\n Source = {3}\n Stack Trace = {4}\n Target Site = {5}"; ;
                errorString = string.Format(errorString, ex.HelpLink, ex.InnerException, ex.Message, ex.Source, ex.StackTrace, ex.TargetSite.ToString());
                return false;
            }
        }
        /// <summary>
        /// Each overload only pairs its list type with the matching tag, so the tag and the cast in
        /// saveLinkedListToSoapXML always agree.
        /// </summary>
        public static void saveLinkedList(LinkedListPartInformationData list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.PartInformationData);
        }
        public static void saveLinkedList(LinkedListStockBoxConfigurationData list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.StockBoxConfigurationData);
        }
        public static void saveLinkedList(LinkedListStockLocationData list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.StockLocationData);
        }
        public static void saveLinkedList(LinkedListStockBoxData list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.StockBoxData);
        }
        
        public static void saveLinkedList(LinkedListSourceData list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.SourceData);
        }
        public static void saveLinkedList(LinkedListPhoneNumberData list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.PhoneNumberData);
        }
        public static void saveLinkedList(LinkedListCompanyData list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.CompanyData);
        }
        public static void saveLinkedList(LinkedListContactData list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.ContactData);
        }
        public static void saveLinkedList(LinkedListUri list)
        {
            saveLinkedListToSoapXML(list, LinkedListTypes.Uri);
        }
        /// <summary>
        /// Each load method casts the deserialized object to its expected list and replaces a null
        /// result, returned when the file is missing, with an empty list; a file holding another
        /// type makes the cast throw.
        /// </summary>
        public static LinkedListPartInformationData loadPartInformationDataLinkedList()
        {
            LinkedListPartInformationData ret = (LinkedListPartInformationData)loadLinkedListFromSoapXML(LinkedListTypes.PartInformationData);
            if(ret == null)
            {
                ret = new LinkedListPartInformationData();
            }
            return ret;
        }
        public static LinkedListStockBoxConfigurationData loadStockBoxConfigurationDataLinkedList()
        {
            LinkedListStockBoxConfigurationData ret = (LinkedListStockBoxConfigurationData)loadLinkedListFromSoapXML(LinkedListTypes.StockBoxConfigurationData);
            if (ret == null)
            {
                ret = new LinkedListStockBoxConfigurationData();
            }
            return ret;
        }
        public static LinkedListStockLocationData loadStockLocationDataLinkedList()
        {
            LinkedListStockLocationData ret = (LinkedListStockLocationData)loadLinkedListFromSoapXML(LinkedListTypes.StockLocationData);
            if (ret == null)
            {
                ret = new LinkedListStockLocationData();
            }
            return ret;
        }
        public static LinkedListStockBoxData loadStockBoxDataLinkedList()
        {
            LinkedListStockBoxData ret = (LinkedListStockBoxData)loadLinkedListFromSoapXML(LinkedListTypes.StockBoxData);
            if (ret == null)
            {
                ret = new LinkedListStockBoxData();
            }
            return ret;
        }

        

        public static LinkedListSourceData loadSourceDataLinkedList()
        {
            LinkedListSourceData ret = (LinkedListSourceData)loadLinkedListFromSoapXML(LinkedListTypes.SourceData);
            if (ret == null)
            {
                ret = new LinkedListSourceData();
            }
            return ret;
        }
        public static LinkedListPhoneNumberData loadPhoneNumberDataLinkedList()
        {
            LinkedListPhoneNumberData ret = (LinkedListPhoneNumberData)loadLinkedListFromSoapXML(LinkedListTypes.PhoneNumberData);
            if (ret == null)
            {
                ret = new LinkedListPhoneNumberData();
            }
            return ret;
        }
        public static LinkedListCompanyData loadCompanyDataLinkedList()
        {
            LinkedListCompanyData ret = (LinkedListCompanyData)loadLinkedListFromSoapXML(LinkedListTypes.CompanyData);
            if (ret == null)
            {
                ret = new LinkedListCompanyData();
            }
            return ret;
        }

        public static LinkedListUri loadUriLinkedList()
        {
            LinkedListUri ret = (LinkedListUri)loadLinkedListFromSoapXML(LinkedListTypes.Uri);
            if (ret == null)
            {
                ret = new LinkedListUri();
            }
            return ret;
        }
        /// <summary>
        /// Bare file names, resolved against the current working directory at the moment a file is
        /// opened.
        /// </summary>
        private static string partSavePath = "part.xml";
        private static string companySavePath = "company.xml";
        private static string contactSavePath = "contact.xml";
        private static string stockBoxConfigurationSavePath = "stockboxconfig.xml";
        private static string stockBoxSavePath = "stockbox.xml";
        private static string stockLocationSavePath = "stocklocation.xml";
        private static string sourceSavePath = "source.xml";
        private static string phoneNumberSavePath = "phonenumber.xml";
        private static string uriSavePath = "uri.xml";
        /// <summary>
        /// Chooses both the file name and the cast in the save and load switches.
        /// </summary>
        private enum LinkedListTypes
        {
            PartInformationData,
            StockBoxConfigurationData,
            StockLocationData,
            StockBoxData,
            SourceData,
            PhoneNumberData,
            CompanyData,
            ContactData,
            Uri
        };
        /// <summary>
        /// Writes list to the file for its tag. FileMode.OpenOrCreate keeps existing bytes, which
        /// is why the length is set after serializing. Any error, including a failed cast, is
        /// printed to the console and swallowed, so the caller cannot tell that a save failed. The
        /// finally block closes the stream either way.
        /// </summary>
        private static void saveLinkedListToSoapXML(Object list, LinkedListTypes type)
        {
            FileStream fileStream = null;
            try
            {
                SoapFormatter sf = new SoapFormatter();
                switch (type)
                {
                    case LinkedListTypes.PartInformationData:
                        // Only the two stock box cases call makeSurePathExistsOrCreateIt first;
                        // the others open the file directly.
                        fileStream = new FileStream(partSavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListPartInformationData)list);
                        break;
                    case LinkedListTypes.StockBoxConfigurationData:
                        // For a bare file name this only confirms that the current folder exists.
                        makeSurePathExistsOrCreateIt(stockBoxConfigurationSavePath);
                        fileStream = new FileStream(stockBoxConfigurationSavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListStockBoxConfigurationData)list);
                        break;
                    case LinkedListTypes.StockLocationData:
                        fileStream = new FileStream(stockLocationSavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListStockLocationData)list);
                        break;
                    case LinkedListTypes.StockBoxData:
                        makeSurePathExistsOrCreateIt(stockBoxSavePath);
                        fileStream = new FileStream(stockBoxSavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListStockBoxData)list);
                        break;
                   
                    case LinkedListTypes.SourceData:
                        fileStream = new FileStream(sourceSavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListSourceData)list);
                        break;
                    case LinkedListTypes.PhoneNumberData:
                        fileStream = new FileStream(phoneNumberSavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListPhoneNumberData)list);
                        break;
                    case LinkedListTypes.CompanyData:
                        fileStream = new FileStream(companySavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListCompanyData)list);
                        break;
                    case LinkedListTypes.ContactData:
                        fileStream = new FileStream(contactSavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListContactData)list);
                        break;
                    case LinkedListTypes.Uri:
                        fileStream = new FileStream(uriSavePath, FileMode.OpenOrCreate, FileAccess.Write);
                        sf.Serialize(fileStream, (LinkedListUri)list);
                        break;
                }
                // The file ends where the new XML ends, so no bytes of a longer earlier list stay.
                if (fileStream != null)
                    fileStream.SetLength(fileStream.Position);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }
        /// <summary>
        /// Returns the deserialized object, or null when the file does not exist.
        /// </summary>
        private static Object loadLinkedListFromSoapXML(LinkedListTypes type)
        {
            Object ret = null;
            FileStream fileStream = null;string path = "";
            try
            {
                SoapFormatter sf = new SoapFormatter();
                switch (type)
                {
                    case LinkedListTypes.CompanyData:
                        path = companySavePath;
                        break;
                    case LinkedListTypes.ContactData:
                        path = contactSavePath;
                        break;
                    case LinkedListTypes.PartInformationData:
                        path = partSavePath;
                        break;
                    case LinkedListTypes.PhoneNumberData:
                        path = phoneNumberSavePath;
                        break;
                    case LinkedListTypes.SourceData:
                        path = sourceSavePath;
                        break;
                    case LinkedListTypes.StockBoxConfigurationData:
                        path = stockBoxConfigurationSavePath;
                        break;
                    case LinkedListTypes.StockBoxData:
                        path = stockBoxSavePath;
                        break;
                    case LinkedListTypes.StockLocationData:
                        path = stockLocationSavePath;
                        break;
                    case LinkedListTypes.Uri:
                        path = uriSavePath;
                        break;
                }
                // FileMode.Open fails on an absent file instead of creating one, so ret stays null
                // in that case.
                fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                ret = sf.Deserialize(fileStream);
            }
            // Only a missing file gives an empty list; a damaged one throws, so that no later save
            // writes over what it holds.
            catch (FileNotFoundException e)
            {
                Console.WriteLine(e.ToString());
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
            return ret;
        }
    }
}
