/*
 * Holds process-wide settings as static state: the input and output field formats read from two
 * XML files, the census benchmark and vintage, the batch size, the temp-file flag and the output
 * location. Setters are private, so other code changes values only through the Override methods.
 * The file paths are recomputed from OutputFileDirectory on every read, so changing the directory
 * moves the temp folder, the error file and the summary file with it. ReadXmlFileFormat must run
 * before anything reads FileFormatIn or FileFormatOut.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ConsoleCensusizer
{
    public static class ConfigurationFile
    {
        /// <summary>
        /// Input Format File Data
        /// </summary>
        public static Dictionary<string, FileFormatElement> FileFormatIn = new Dictionary<string, FileFormatElement>();

        /// <summary>
        /// Output Format File Data
        /// </summary>
        public static Dictionary<string, FileFormatElement> FileFormatOut = new Dictionary<string, FileFormatElement>();
        

        /// <summary>
        /// A simpler List type collection of format elements
        /// </summary>
        static List<FileFormatElement> FileFormatElements = new List<FileFormatElement>();


        /// <summary>
        /// Whether temp files should be deleted.  Default is to delete and not save;
        /// a runtime option to prevent deleting is available.  See ConfigurationFile.OverrideTempFileDelete() below.
        /// </summary>
        public static Boolean DeleteTempFile { get; private set; } = true;


        /// <summary>
        /// Benchmark for the Census API; this is the number the Census Bureau gives you their data is based upon.  A new one is
        /// usually available (or IMMINENT) every two years.
        /// 
        /// "4" is the as of February 2022 most recent benchmark.
        /// 
        /// ** This is read in from the user at runtime
        /// </summary>
        public static string Benchmark { get; private set; } = "4";


        /// <summary>
        /// Updated vintage for the Census API; typically coincides with the new benchmark available (imminent) every two years, but isn't
        /// always released along with the new year for the Decennial Census.
        /// 
        /// "4" is the as of February 2022 most recent benchmark, since the corresponding vintage was available along with the 2022 benchmark.
        /// 
        /// ** This is read in from the user at runtime
        /// </summary>
        public static string Vintage { get; private set; } = "4";


        /// <summary>
        /// The output file directory the processed batch file will be written into.
        /// 
        /// ** over-writable from user via GUI
        /// 
        /// see:  ConfigurationFile.DefaultOutputDirectory() below to find out the default value.
        /// </summary>
        public static string OutputFileDirectory { get; private set; } = DefaultOutputDirectory();
        /// <summary>
        /// Evaluated on every read from the current date, so the result file is named for the day
        /// it is written, not the day the run began.
        /// </summary>
        public static string OutputFileName
        {
            get
            {
                // generate a file name based upon the current Date (without the time, just like Excel exports do)
                return $"ResultsFile{DateTime.Now.ToString("MMM-dd-yyyy")}.txt";
            }
        }


        /// <summary>
        /// A directory that is unlikely to already exist; the directory is created within the Output File Directory;
        /// see ConfigurationFile.OutputFileDirectory property
        /// </summary>
        public static string TempFileDirectory { get { return Path.Combine(OutputFileDirectory, "TempFiles") + Path.DirectorySeparatorChar; } } 


        /// <summary>
        /// A place to store the Error File; existing files are appended to by design (e.g. an already existing error file is not overwritten)
        /// </summary>
        public static string ErrorFileUri { get { return Path.Combine(OutputFileDirectory, "Errors.txt"); } }

        /// <summary>
        /// Error summary file; prints a summary of myriad "behind the scenes" errors from the different Geocoding process (data input format, invalid addresses, unmatched addresses,
        /// completion time, etc.)
        /// </summary>
        public static string ErrorSummaryFileUri { get { return Path.Combine(OutputFileDirectory, "ErrorsSummary.txt"); } }

        /// <summary>
        /// The number of records that will be sent to the API per HTTP Post
        /// </summary>
        public static int BatchSize { get; private set; } = 100;
        
        /// <summary>
        /// Operator to override the DeleteTempFile property; true: delete temp file, false: save temp file
        /// 
        /// This should allow a user a way to interface with the program and modify their settings
        /// manually without having a manual config file available...e.g. UI settings, etc.
        /// </summary>
        public static void OverrideTempFileDelete(bool option) { 
            // Only stores the given value. The setter stays private, so this is the one way to
            // change it.
            DeleteTempFile = option;
        }

        /// <summary>
        /// Sets the benchmark value (e.g. "4" = 2022 Data)
        /// </summary>
        /// <param name="option">The string value of the benchmark to use (doesn't convert due to API specifcations that it's a string)</param>
        public static void OverrideBenchmarkOption(string option)
        {
            // Stored as given with no check. UseMessengerService passes it to Messenger on each
            // batch call.
            Benchmark = option;
        }

        /// <summary>
        /// Sets the vintage value for the Census API; looks the same as benchmark, but usually goes 
        /// with the decennial census.  Since this refers to a specific year dataset for the Census Bureau,
        /// not ALL Vintages are available (and typically reflect the vintage of non-decennial census years).
        /// 
        /// e.g. the 2020 is not available for 2011, according to the interactive API explorer.
        /// </summary>
        /// <param name="option">The string value of the vintage dataset to use (doesn't convert due to API specifcations that it's a string)</param>
        public static void OverrideVintageOption(string option)
        {
            // Stored as given with no check. Like the benchmark, it is sent with every batch call.
            Vintage = option;
        }

        public static void OverrideOutputDirOption(String dir)
        {
            // This also moves TempFileDirectory, ErrorFileUri and ErrorSummaryFileUri, which are
            // built from it on each read. The folder itself is created only when a run writes.
            OutputFileDirectory = dir;
        }

        /// <summary>
        /// Grab a default output directory (for write permissions) as an option for the user.
        /// </summary>
        /// <returns>a string representing the path to the default destination directory</returns>
        public static string DefaultOutputDirectory()
        {
            // The folder name is the current date and time to the second. The property initializer
            // calls this once when the class is first used, so every later run in the same process
            // shares that folder unless it is overridden.
            string dirId = DateTime.Now.ToString("MMM-dd-yyyy HH-mm-ss") + Path.DirectorySeparatorChar;
            // Path.GetTempPath ends with a separator, so the result is the user's temp folder, a
            // fixed subfolder and the timestamp folder, ending in the platform's separator.
            return Path.GetTempPath() + "TorreRix" + Path.DirectorySeparatorChar + dirId;
        }

        /// <summary>
        /// Processes the XML config files within the BIN directory
        /// All errors contained in the config file must be found in
        /// order for this program to successfully load the config file
        /// into Dictionaries
        /// 
        /// The general flow of this is to read in the input formatting file, then the output formatting file
        /// </summary>
        public static void ReadXmlFileFormat()
        {
            // Each run starts from empty dictionaries, so a second run does not add the keys again.
            FileFormatIn.Clear();
            FileFormatOut.Clear();
            // Parses the input file format; write it into a dictionary object for use in later methods
            var inputXmlDocument = new XmlDocument();
            // A relative path resolves against the current working directory.
            inputXmlDocument.Load("FileFormat_Input.xml");
            // Each field element must have all six children, because a missing one makes the
            // indexer return null and the InnerText access throw NullReferenceException. The
            // values are kept as trimmed strings.
            foreach (XmlNode node in inputXmlDocument.GetElementsByTagName("field"))
            {
                var fileFormatElement = new FileFormatElement();

                // fields in the format are defined in the .xml tags; see documentation for proper XML specifications
                fileFormatElement.Name = node["field_name"].InnerText.Trim();
                fileFormatElement.StartPosition = node["startPos"].InnerText.Trim();
                fileFormatElement.FieldLength = node["fieldLength"].InnerText.Trim();
                fileFormatElement.Regex = node["validationRule"].InnerText.Trim();
                fileFormatElement.ErrorMessage = node["errorMessage"].InnerText.Trim();
                fileFormatElement.ErrorCode = node["errorCode"].InnerText.Trim();
                // Keyed by the trimmed field_name, the same text as Name. Dictionary.Add throws
                // ArgumentException if a file names a field twice.
                FileFormatIn.Add(node["field_name"].InnerText.Trim(), fileFormatElement);
            }

            // Parses the output format; write it into a dictionary object for use in later methods
            var outputXmlDocument = new XmlDocument();
            // Same element layout as the input file. The fallback output writer reads Name and
            // FieldLength from these entries.
            outputXmlDocument.Load("FileFormat_Output.xml");
            foreach (XmlNode node in outputXmlDocument.GetElementsByTagName("field"))
            {
                var fileFormatElement = new FileFormatElement();

                // fields in the format are defined in the .xml tags; see documentation for proper XML specifications
                fileFormatElement.Name = node["field_name"].InnerText.Trim();
                fileFormatElement.StartPosition = node["startPos"].InnerText.Trim();
                fileFormatElement.FieldLength = node["fieldLength"].InnerText.Trim();
                fileFormatElement.Regex = node["validationRule"].InnerText.Trim();
                fileFormatElement.ErrorMessage = node["errorMessage"].InnerText.Trim();
                fileFormatElement.ErrorCode = node["errorCode"].InnerText.Trim();
                // Insertion order here is the order in which the fallback writer enumerates
                // FileFormatOut.Values.
                FileFormatOut.Add(node["field_name"].InnerText.Trim(), fileFormatElement);
            }
        }

        /// <summary>
        /// A plain holder for one field's settings, all kept as strings; numbers such as
        /// FieldLength are parsed where they are used. The XmlElement attributes matter only to
        /// XmlSerializer, because ReadXmlFileFormat fills the properties by hand.
        /// </summary>
        public class FileFormatElement
        {
            /// <summary>
            /// The name of the field, from the configuration file
            /// 
            /// example (for input):  "Id", "StreetAddress", etc.
            /// </summary>
            [XmlElement("fieldName")] 
            public string Name { get; set; }

            /// <summary>
            /// The start position of the field, from the configuration file; usually custom format-dependent
            /// 
            /// example (for input):  Id has StartPosition 0; street address starts after the Id (Id length is 6 per input format XML)
            /// </summary>
            [XmlElement("startPos")]
            public string StartPosition { get; set; }


            /// <summary>
            /// The maximum length of the field, from the configuration file; usually custom format-dependent, but can be dependent
            /// upon output constraints of APIs that process the calls, etc.
            /// 
            /// example (for input):  6 chars is the maximum length of the Id as a decimal integer; the field length to index is the max length of the field (according to the input format)
            /// 
            /// ** affects indexing (direct read in from a text file instead of a CSV or TSV)
            /// </summary>
            [XmlElement("fieldLength")] 
            public string FieldLength { get; set; }


            /// <summary>
            /// A regex identifying what types of allowed characters are in the field
            /// 
            /// example #1 (for both input/output):  For the ID, only digits are allowed
            /// example #2 (for both input/output):  Some fields allow a-z (mixed or uppercase type formatting) characters and
            /// 3-digit or 5-digit ZIP code but no more than 5 (e.g. ZIP Plus 4 codes, decimals, commas, floats, etc. are to be scrubbed)
            /// </summary>
            [XmlElement("validationRule")] 
            public string Regex { get; set; }

            /// <summary>
            /// A human-readable validation message that is printed to the user when the validation REGEX (above) test fails
            /// </summary>
            [XmlElement("errorMessage")] 
            public string ErrorMessage { get; set; }


            /// <summary>
            /// An error code to associate with the validation REGEX (above) test pass or failure
            /// 
            /// This error code is matched with a detailed error message during the express parsing
            /// of the config file; it has to SENSIBLY EXIST in the config file in order for this program
            /// to properly validate the input addresses; see documentation for errors that are possible
            /// </summary>
            [XmlElement("errorCode")] 
            public string ErrorCode { get; set; }
        }
    }
}
