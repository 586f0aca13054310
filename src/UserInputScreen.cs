/*
 * Drives the console flow. Main_CONSOLE fills a number-to-action menu table, sets up the shared
 * HTTP client and repeats MenuNavigation until a valid choice has run. The batch choice walks
 * through four prompts in a fixed order: input file, output folder, benchmark and vintage, then
 * temp-file cleanup. Each prompt loops until its answer passes and then stores the result through
 * ConfigurationFile's override methods; then the file is geocoded with those settings.
 * Crashes are written to a timestamped log under the system
 * temp path and rethrown, and the finally block removes the temp directory when DeleteTempFile is
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ConsoleCensusizer
{
    public static class UserInputScreen
    {
        const string programTitle = "Simple Address Geocoder.";

        const string instructions = "Main menu — Navigation \n" +
            " 1.) Find Geographies... for all addresses in a file.  \n" +
            " 2.) Exit";

        const string invalidInput = "You entered an invalid choice in the navigation menu.  Please read the instructions and try again.  ";

        const string invalidHttpResponse = "The geocoder did not return a successful response.  (HTTP Response Code is not between 200 and 299.)";

        /// <summary>
        /// The keys are the numbers the user types and MenuNavigation looks them up, so a new
        /// option needs an entry here and a line in instructions.
        /// </summary>
        static Dictionary<int, Action> menuChoiceToMethod;

        public static void Main_CONSOLE()
        {
            try
            {
                // A new table is built on each call, so running this again does not trip Add's
                // duplicate-key exception.
                menuChoiceToMethod = new Dictionary<int, Action>();
                menuChoiceToMethod.Add(1, batchFileAddressLookup);
                menuChoiceToMethod.Add(2, QuitApplication);

                // This has to run before any menu action sends a request.
                Messenger.InitializeHttpClient();

                bool actionCompleted;
                // MenuNavigation returns false only for bad input, so the menu repeats until some
                // action has been invoked.
                do
                {
                    actionCompleted = MenuNavigation();
                } while (!actionCompleted);
            }

            catch (Exception e)
            {
                // Same crash-log steps as Program.Main: the folder is created on first use, and
                // the timestamped name keeps logs apart unless two crashes fall in the same
                // second.
                string tempFolderPath = Path.GetTempPath() + "TorreRix" + Path.DirectorySeparatorChar;
                DirectoryInfo tempDirectoryInfo = new DirectoryInfo(tempFolderPath);
                if (!tempDirectoryInfo.Exists)
                {
                    tempDirectoryInfo.Create();
                }
                string fileName = String.Format("CrashLog{0}.log", DateTime.Now.ToString("MMM-dd-yyyy HH-mm-ss"));
                string logFilePath = tempFolderPath + fileName;
                string stackTrace = e.StackTrace != null ? e.StackTrace : "exception.StackTrace is null";
                string exceptionMessage = e.Message != null ? e.Message : "exception.Message is null";
                string innerException = e.InnerException != null ? e.InnerException.ToString() : "exception.InnerException is null";
                string logFileMessage = String.Format("Exception: {0} " +
                    "\nStack Trace:\n{1} " +
                    "\nMessage:\n{2} " +
                    "\nInnerException:\n{3}",
                    e.ToString(), stackTrace, exceptionMessage, innerException);
                File.WriteAllText(logFilePath, logFileMessage);
                Console.WriteLine("Crashed!  Message written to logfile.");
                throw;
            }

            finally
            {
                // Reads the choice stored by TempFileHandling; this runs after success and also
                // before a rethrown exception leaves, and it removes the folder along with its
                // contents.
                if (Directory.Exists(ConfigurationFile.TempFileDirectory) && ConfigurationFile.DeleteTempFile == true)
                {
                    Directory.Delete(ConfigurationFile.TempFileDirectory, true);
                }

                Console.WriteLine("\nHit the ENTER key to quit the program.");
                Console.ReadLine();
            }
        }

        private static bool MenuNavigation()
        {
            Console.WriteLine(programTitle);
            Console.WriteLine("Please refer to our documentation, using the link provided below:");
            Console.WriteLine("https://docs.example/address-geocoder-guide");
            Console.WriteLine();
            Console.WriteLine(instructions);

            // Non-numeric text fails TryParse, and a number with no table entry fails ContainsKey;
            // either way the menu is shown again.
            if (!int.TryParse(Console.ReadLine(), out int userChoice) || !menuChoiceToMethod.ContainsKey(userChoice))
            {
                Console.WriteLine(invalidInput);
                return false;
            }

            // Invoke runs synchronously, so true is returned only after the chosen action has
            // finished.
            menuChoiceToMethod[userChoice].Invoke();
            return true;
        }

        private static void QuitApplication()
        {
            Console.WriteLine("Exiting utility...");
            // Ends the process at once with exit code 0 instead of returning to the menu loop.
            System.Environment.Exit(0);
        }

        private static void singleAddressLookup()
        {
            Console.WriteLine("Enter the address that you want geocoded.");

            Console.WriteLine("Enter the street address:");
            string streetAddress = Console.ReadLine();

            Console.WriteLine("Enter the city:");
            string city = Console.ReadLine();

            Console.WriteLine("Enter the state:");
            string state = Console.ReadLine();

            Console.WriteLine("Enter the zipcode:");
            string zipcode = Console.ReadLine();

            // The Id is the fixed text 1, and no row-length or regex checks run because this
            // constructor does not validate.
            StudentAddress studentAddress = new StudentAddress("1", streetAddress, city, state, zipcode);
            var messageTask = Messenger.SendOneLineRequest(studentAddress);
            // Blocks this thread until the GET completes or the client's three-minute timeout
            // cancels it; a failure surfaces from Wait as an AggregateException.
            messageTask.Wait();
            string userResponse = messageTask.Result;

            // An empty string is how Messenger reports a status code outside the success range.
            if (userResponse.Length == 0)
            {
                Console.WriteLine(invalidHttpResponse);
            }

            JsonHandler jsonHandler = new JsonHandler(userResponse);

            Console.WriteLine(jsonHandler.GeographicId);
        }

        private static void batchFileAddressLookup()
        {
            // The four prompts run in this order; the input path is returned, and each of the others
            // stores its answer in ConfigurationFile before the next begins.
            Console.WriteLine("Begin batch file processing.\n");
            string inputFilePath = InputFilePathCollection();
            OutputDirectorySelection();
            BenchmarkVintageSelector();
            TempFileHandling();

            // BatchFileStart cannot be awaited; a run ends by reporting 100 percent after its files
            // are written, so this returns only then.
            var runFinished = new System.Threading.ManualResetEventSlim();
            new BatchFile().BatchFileStart(inputFilePath, percent => { if (percent == 100) runFinished.Set(); }, Console.WriteLine);
            runFinished.Wait();
        }

        private static bool ValidateInput(string input, Dictionary<string, string> validValues)
        {
            // The lookup is by key with the default comparer, so it is exact and case-sensitive;
            // the descriptions shown to the user are never matched.
            if (validValues.ContainsKey(input))
            {
                return true;
            }
            Console.WriteLine("User entered input is invalid.  Please try again.");
            return false;
        }

        /// <summary>
        /// Returns the first entered path that names an existing file.
        /// </summary>
        private static string InputFilePathCollection()
        {
            string inputFilePath;
            bool validChoice = false;
            do
            {
                Console.WriteLine("Provide the full path to the INPUT file.  (Please check our documentation for the input file specification.)  \n" +
                    "Example:  C:\\Users\\Alex\\Documents\\MyInputFile.txt \n" +
                    "Enter your path now:");

                inputFilePath = Console.ReadLine();
                // An empty answer re-prompts; a non-empty one must name an existing file.
                if (inputFilePath.Equals(""))
                {
                    Console.WriteLine("The path you provided (for the input file) was empty.  You must provide the complete path to the input file.  \n" +
                        "Please try again.\n\n");
                    validChoice = false;
                }

                else
                {
                    FileInfo currentFileInfo = new FileInfo(inputFilePath);
                    // FileInfo.Exists is false for a folder path, so a folder is never accepted
                    // here.
                    if (currentFileInfo.Exists && currentFileInfo.Attributes != FileAttributes.Directory)
                    {
                        validChoice = true;
                    } else
                    {
                        Console.WriteLine("The path provided for the input file was invalid; please try again.");
                        validChoice = false;
                    }
                }

            } while (!validChoice);

            return inputFilePath;
        }

        /// <summary>
        /// Loops until the chosen path already exists as a folder or has just been created as one.
        /// </summary>
        private static void OutputDirectorySelection() 
        {
            bool overrideSuccessful = false;
            DirectoryInfo outputDirectory;
            do
            {
                string defaultOutputDirectoryNotice = "\nBy default, all output files will be written to the following directory:";
                Console.WriteLine(defaultOutputDirectoryNotice);
                Console.WriteLine(ConfigurationFile.OutputFileDirectory);
                string promptForOverride = "\nTo accept this output directory, hit the ENTER key.  \n" +
                "Alternatively, enter a different output directory here:";
                Console.WriteLine(promptForOverride);
                string outputDirectoryOverride = Console.ReadLine();

                // Blank input keeps the configured default folder.
                if (outputDirectoryOverride.Equals(""))
                {
                    outputDirectory = new DirectoryInfo(ConfigurationFile.OutputFileDirectory);
                } else
                {
                    outputDirectory = new DirectoryInfo(outputDirectoryOverride);
                }

                // A missing folder is created (a file of that name is not missing), and Refresh
                // reloads the cached attributes so the check below sees the new folder rather than
                // the state read before Create.
                if (!outputDirectory.Exists && !File.Exists(outputDirectory.FullName))
                {
                    outputDirectory.Create();
                    outputDirectory.Refresh();
                    if (outputDirectory.Attributes.HasFlag(FileAttributes.Directory))
                    {
                        overrideSuccessful = true;     
                    } else
                    {
                        overrideSuccessful = false;
                        Console.WriteLine("If you are choosing to override the default OUTPUT DIRECTORY, the path provided must lead" +
                            " to a FOLDER.  If the folder already exists, you must have read/write access.  If the directory entered" +
                            " does not already exist, this program will attempt to create it with read/write access.  Please try again.");
                    }

                 } else if (outputDirectory.Attributes.HasFlag(FileAttributes.Directory))
                 {
                        Console.WriteLine("\nProvided path exists and is a directory.  Proceed.");
                        overrideSuccessful = true;

                 }  else // neither scenario (DNE or is not directory) was true
                    {
                        Console.WriteLine("\nProvided path is NOT a directory.  Please try again.");
                        Console.WriteLine(defaultOutputDirectoryNotice);
                        Console.WriteLine(ConfigurationFile.OutputFileDirectory);
                        Console.WriteLine(promptForOverride);
                        overrideSuccessful = false;
                    }



            } while (!overrideSuccessful);
                // FullName is absolute, so a relative entry is stored resolved against the current
                // working directory.
                ConfigurationFile.OverrideOutputDirOption(outputDirectory.FullName);
        }

        /// <summary>
        /// Runs two loops in sequence, benchmark then vintage, and each one stores its validated
        /// code.
        /// </summary>
        private static void BenchmarkVintageSelector()
        {
            // The keys are the codes the user types; the values are only displayed.
            var validBenchmarks = new Dictionary<string, string>
            {
                {"4", "Public_AR_Current (DEFAULT)"},
                {"8", "Public_AR_TAB2020"},
                {"2020", "Public_AR_Census2020"}
            };
            string benchmarkSelection;
            bool validChoice = false;
            do
            {
                Console.WriteLine("When geocoding your address, you need to select a benchmark (time period) and select a vintage of geography.\n" +
                    "The benchmark is the time period when we created a snapshot of our data (generally done twice a year). \n" +
                    "For example, Public_AR_Census2010 is the snapshot we took of the database in 2010. \n" +
                    "Public_AR_Current is the most recent snapshot we took of our dataset.\n" + 
                    "Benchmark options: ");

                foreach (KeyValuePair<string, string> element in validBenchmarks)
                    Console.WriteLine($"\t{element.Key}\t|\t{element.Value}");
                Console.WriteLine("DEFAULT OPTION: Public_AR_Current (4)\n" +
                    "Leave blank and hit enter to accept default, or enter the override value now:");

                benchmarkSelection = Console.ReadLine();
                // Blank input selects the default benchmark code 4.
                if (benchmarkSelection == string.Empty)
                {
                    benchmarkSelection = "4";
                }

                validChoice = ValidateInput(benchmarkSelection, validBenchmarks);
                if (!validChoice)
                {
                    Console.WriteLine("Provided answer is invalid, please enter a number from the list of provided options." +
                        "  For example, if you wanted to select 'Public_AR_Current' you would enter '4'");
                }
            } while (!validChoice);
            // This is stored before the vintage prompt begins.
            ConfigurationFile.OverrideBenchmarkOption(benchmarkSelection);

            // Each key is a vintage code the user can type, and its label names the vintage and
            // benchmark it belongs to.
            var validVintagesForBenchmarks = new Dictionary<string, string>
            {
                {"4", "Current Vintage - Current Benchmark" },
                {"410", "Census2010 Vintage - Current Benchmark" },
                {"417", "ACS2017 Vintage - Current Benchmark" },
                {"418", "ACS2018 Vintage - Current Benchmark" },
                {"419", "ACS2019 Vintage - Current Benchmark" },
                {"420", "Census2020 Vintage - Current Benchmark" },
                {"8", "Current Vintage - TAB2020 Benchmark" },
                {"810", "Census2010 Vintage - TAB2020 Benchmark" },
                {"817", "ACS2017 Vintage - TAB2020 Benchmark" },
                {"818", "ACS2018 Vintage - TAB2020 Benchmark" },
                {"819", "ACS2019 Vintage - TAB2020 Benchmark" },
                {"820", "Census 2020 Vintage - TAB2020 Benchmark" },
                {"2020", "Census 2020 Vintage - Census 2020 Benchmark" },
                {"2010", "Census 2010 Vintage - Census 2020 Benchmark" }
            };
            string vintageSelection = string.Empty;
            validChoice = false;
            do
            {
                Console.WriteLine("The vintage of geography is the census or survey that the data relates to. \n" +
                    "For example, Census2010_Census2010 are the address ranges from the 2010 Census at the time of the 2010 Census. \n" +
                    "You can also obtain the 2010 Census address ranges as of our most recent benchmark. \n" +
                    "The vintages you see available depends on the benchmark you selected. \n");

                foreach (var element in validVintagesForBenchmarks)
                    Console.WriteLine($"\t{element.Key}\t|\t{element.Value}");
                Console.WriteLine("DEFAULT OPTION:  'Current Vintage - Current Benchmark' (4) \n" +
                    "Leave blank and hit enter to accept this default, or enter the override value now:");

                vintageSelection = Console.ReadLine();
                if (vintageSelection == string.Empty)
                {
                    // Blank input selects vintage code 4, shown as the default above.
                    vintageSelection = "4";
                }

                validChoice = ValidateInput(vintageSelection, validVintagesForBenchmarks);
            } while (!validChoice);
            ConfigurationFile.OverrideVintageOption(vintageSelection);
        }

        private static void TempFileHandling()
        {
            // Only these exact spellings are accepted; blank maps to true, so pressing Enter
            // chooses deletion, while YES or any other text re-prompts.
            var userInputMapping = new Dictionary<string, bool>
            {
                {"", true },
                {"Yes", true },
                {"yes", true },
                {"Y", true },
                {"y", true },
                {"No", false },
                {"no", false },
                {"N", false },
                {"n", false },
            };

            Console.WriteLine("Should the utility delete the TempFile when processing is complete? \n" +
                "Leave blank and hit enter to accept default, or enter the override value now. \n" +
                "We recommend that the file is deleted, however keeping the TempFile may assist you if there are errors.");
            string deleteTempFile = string.Empty;
            bool validChoice = false;
            do
            {
                Console.WriteLine("Enter Y or N to continue.  Default option:  Y \n");
                deleteTempFile = Console.ReadLine();
                validChoice = userInputMapping.ContainsKey(deleteTempFile);
            } while (!validChoice);
            // The stored flag is read in the finally blocks of Program.Main and Main_CONSOLE to
            // decide whether the temp directory is removed.
            ConfigurationFile.OverrideTempFileDelete(userInputMapping[deleteTempFile]);
        }
    }
}
