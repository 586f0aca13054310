/*
 * Runs one conversion job from start to finish. BatchFileStart loads the format config and parses
 * each input line into a StudentRecord keyed by its address Id. It writes the valid addresses to
 * numbered temp CSV files, sends each file to the geocoder through Messenger, and attaches the
 * parsed results back to the records by record id. If a batch call is cancelled, it hands the
 * whole job to BatchFileStartFallback, which re-reads the input and sends one request per record.
 * Both paths then write the same error file, error summary and padded output file, and they share
 * the StudentRecords dictionary, the start and end times and the message callback held in fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace ConsoleCensusizer
{
    public class BatchFile
    {
        // the following include 2 IO calls:  reading an xml file to create the dictionaries, then the inputting of all the file names
        

        private Dictionary<string, StudentRecord> StudentRecords = new Dictionary<string, StudentRecord>();

        /// <summary>
        /// Set at the start and end of a run. PrintPerformanceMetrics and processingTimeSpan report
        /// an elapsed time only once both are non-null.
        /// </summary>
        DateTime? startTime = null;
        DateTime? endTime = null;

        /// <summary>
        /// Its DisplayName is appended to the start and finish times in the metrics text.
        /// </summary>
        TimeZoneInfo myTimeZone = TimeZoneInfo.Local;

        /// <summary>
        /// Copied from the start methods' parameter so that CreateTempFiles, which takes no
        /// callback, can report the batch count. It must be set before that call, or the call has
        /// nothing to invoke.
        /// </summary>
        Action<string> AppendToMessageBox; // Output message action from GUI, to write output in the GUI

        /// <summary>
        /// Null until both times are set. For example, a start and an end ninety seconds apart give
        /// 00:01:30.
        /// </summary>
        TimeSpan? processingTimeSpan
        {
            get
            {
                if ((endTime != null) && (startTime != null))
                {
                    return endTime - startTime;
                }
                return null;
            }
        }

        public BatchFile() { }

        /// <summary>
        /// Sends one address through Messenger's one-line request and returns the raw response
        /// text, which the caller parses as JSON.
        /// </summary>
        private async Task<string> ProcessSingleRecord(StudentRecord record)
        {
            return await Messenger.SendOneLineRequest(record.studentAddress);
        }

        /// <summary>
        /// Geocodes every record with one request each. It reloads the input file instead of
        /// reusing the batch pass, so results from batches that finished before the cancellation
        /// are dropped along with the cleared dictionary. It relies on ConfigurationFile already
        /// holding the formats read by BatchFileStart, because it does not call ReadXmlFileFormat
        /// itself.
        /// </summary>
        public async void BatchFileStartFallback(string pathToBatchFile, Action<double> UpdateProgressBarAction, Action<string> AppendToMessageBox)
        {
            // The clock restarts here, so the reported time covers only the one-at-a-time pass and
            // not the abandoned batch attempt.
            startTime = DateTime.Now;
            this.AppendToMessageBox = AppendToMessageBox;
            // ReadAllLines loads the whole input at once, and each line becomes one record, blank
            // lines included.
            string[] recordFromFile = File.ReadAllLines(pathToBatchFile);



            // Duplicate rows are collected here and written to the error file only after the
            // per-record errors, so they always appear at its end.
            List<string> duplicatedKeyErrors = new List<string>();

            // The clear is needed because BatchFileStart filled this same dictionary before
            // falling back. Without it, every Id would already be present and each row would be
            // reported as a duplicate.
            StudentRecords.Clear(); // force clear data collection, in-case it was set by a previous run.

            foreach (string addressRecord in recordFromFile)
            {
                // parse the string into a record object
                StudentRecord nextRecord = new StudentRecord(addressRecord);

                // return error if a duplicate unique record id is found
                if (!StudentRecords.ContainsKey(nextRecord.studentAddress.Id))
                {
                    // The first row with a given Id wins, and later rows with that Id survive only
                    // as code 10 error lines. For example, if Id 123 appears on rows 4 and 9, row
                    // 4 is kept and row 9 is reported.
                    StudentRecords.Add(nextRecord.studentAddress.Id, nextRecord);
                }
                else
                {
                    //send the errors to a list, then write to file at the end; have to append new info to the existing file
                    var keyError = nextRecord.studentAddress.Id + ",10,Duplicate ID error on ROW NUMBER " + nextRecord.RowNumber;
                    duplicatedKeyErrors.Add(keyError);
                }
            }

            int recordsProcessedSoFar = 0;

            AppendToMessageBox($"Starting to convert {StudentRecords.Values.Count} rows from the input file.");

            // Process each record one at a time
            double percentComplete = 0.0;
            // Unlike the batch path, every record is sent here, including those whose address
            // failed validation. Requests run strictly one after another because each is awaited
            // before the next starts.
            foreach (var record in StudentRecords.Values)
            {
                string rawHttpResponse = await ProcessSingleRecord(record);               

                // Deserialize the reponse from the API
                try
                {
                    // A response that is empty or is not valid JSON throws JsonException and
                    // leaves that record's geocodingResult unset. Other exception types are not
                    // caught here.
                    JsonDocument jsonDocument = JsonDocument.Parse(rawHttpResponse);
                    // The result is tagged with the record's RecordId, which the output and error
                    // lines use.
                    record.geocodingResult = new GeocodingResult(jsonDocument, record.RecordId);
                }
                catch (JsonException)
                {
                   // The run goes on after a bad response. The record is only reported in the
                   // message box here, and it counts as failed in the metrics.
                   AppendToMessageBox($"Failed to parse record due to a JsonException (invalid response) #: {record.RecordId}");
                }

                // Increment the Progress Bar
                recordsProcessedSoFar++;
                // Percent done after each record, computed in double because 100.0 comes first.
                // For example, 3 of 4 records gives 75.0, and the last record gives exactly 100.0.
                percentComplete = 100.0 * recordsProcessedSoFar / StudentRecords.Values.Count;
                UpdateProgressBarAction(percentComplete);

                // Reports every hundredth record, so a run of 250 records shows messages at 100
                // and 200 only.
                if (recordsProcessedSoFar % 100 == 0)
                {
                    AppendToMessageBox($"Number of records processed so far: {recordsProcessedSoFar}");
                }
            }

            // 2022-02-17 -- new error print process; errorRecords property is now stored on addresses 
            // (since it was a rewrite previously, kept the same process as before and moved the property to within addresses;
            // little extra work and obeys SOC)
            List<string> errorStrings = new List<string>();
            // The header goes first so the error file opens with its column names. The lines that
            // follow use the same comma-separated layout.
            errorStrings.Add("<Row ID>,<Error Code #>,<Error Message>");
            // For each record this writes a code 6 line if convertSuccessful is false, then one
            // line per validation error in the order stored on the address. A null
            // convertSuccessful writes no code 6 line.
            foreach (StudentRecord record in StudentRecords.Values)
            {
                // print the error messages
                if ((record.convertSuccessful != null) && (record.convertSuccessful == false))
                {
                    // if a specific record was not converted, convertSuccessful is NOT ASSIGNED and is still null
                    string convertMsg = $"{record.RecordId},6,Address not located in US Census Bureau API, OR there were multiple matching addresses.";
                    errorStrings.Add(convertMsg);                    
                }


                // move error printing out of the GeocodeResult object and into the main program so the 
                // export process is not being done in a constructor or in a data structure
                foreach (ErrorRecord error in record.studentAddress.errorRecords)
                {
                    //output the required values for future print
                    var errorString = $"{record.RecordId},{error.Code},{error.Message}";
                    errorStrings.Add(errorString);
                }
            }



            // make sure the directory exists first
            var tempFileDir = new DirectoryInfo(ConfigurationFile.TempFileDirectory);
            // Creating the TempFiles subfolder also creates the output directory above it, where
            // the error files and the result file are written.
            if (!tempFileDir.Exists)
            {
                tempFileDir.Create();
            }

            // write the error file at the end
            WriteToFile(errorStrings.ToArray(), ConfigurationFile.ErrorFileUri);

            // write the duplicated GUID error file messages, appending to the error file
            WriteToFile(duplicatedKeyErrors.ToArray(), ConfigurationFile.ErrorFileUri);

            //end total job processing time
            endTime = DateTime.Now;

            // write the error file SUMMARY
            List<string> errorsSummaryList = new List<string>();

            // sums
            errorsSummaryList.Add(PrintPerformanceMetrics());

            // The summary file starts with the timing and conversion counts, so endTime must be
            // set before this call or the timing line becomes the error text.
            WriteToFile(errorsSummaryList.ToArray(), ConfigurationFile.ErrorSummaryFileUri);

            // loop through and find all the different error codes
            int countErrorCodeOne = 0;
            int countErrorCodeTwo = 0;
            int countErrorCodeThree = 0;
            int countErrorCodeFour = 0;
            int countErrorCodeFive = 0;
            int countNonMatched = 0;
            int flagForMarylandAddress = 0;

            //this loop is necessary because some addresses had more than one error code per record 
            foreach (StudentRecord addressRecord in StudentRecords.Values)
            {
                // do a flag IF for CONVERT SUCCESSFUL == FALSE
                // NOTE:  .CONVERTSUCESSFUL is a NULLABLE BOOLEAN, SO WE NEED TO CHECK:  1) does CONVERT SUCCESSFUL have a VALUE; if so, 2) what's the value?
                if (addressRecord.convertSuccessful.HasValue && addressRecord.convertSuccessful == false)
                {
                    // Only false counts here. A record whose convertSuccessful is still null is
                    // not counted as unmatched, though PrintPerformanceMetrics counts it as
                    // failed.
                    countNonMatched++;
                }

                foreach (ErrorRecord currentErrorRecord in addressRecord.studentAddress.errorRecords)
                {
                    // One record can add to several counters. Codes other than 1 to 5 and 8 match
                    // no case and are left out of the summary.
                    switch (currentErrorRecord.Code)
                    {
                        case 1:
                            countErrorCodeOne++;
                            break;
                        case 2:
                            countErrorCodeTwo++;
                            break;
                        case 3:
                            countErrorCodeThree++;
                            break;
                        case 4:
                            countErrorCodeFour++;
                            break;
                        case 5:
                            countErrorCodeFive++;
                            break;
                        case 8:
                            // Code 8 errors feed the MARYLAND warning line of the summary.
                            flagForMarylandAddress++;
                            break;
                    }
                }
            }
            
            // print the total errors
            List<string> errorSummaryAddendumList = new List<string>();

            errorSummaryAddendumList.Add($"Improperly formatted unique record ID; must be an integer with one to six digits.  Number of errors of error code 1: {countErrorCodeOne}");
            errorSummaryAddendumList.Add($"Improperly formatted street address provided (incomplete, non-existent).  Number of errors of error code 2: {countErrorCodeTwo}");
            errorSummaryAddendumList.Add($"Improperly formatted city provided (incomplete, non-existent).  Number of errors of error code 3: {countErrorCodeThree}");
            errorSummaryAddendumList.Add($"Improperly formatted state abbreviation provided (incomplete, non-existent).  Number of errors of error code 4: {countErrorCodeFour}");
            errorSummaryAddendumList.Add($"Improperly formatted zip code provided (incomplete, non-existent).  Number of errors of error code 5: {countErrorCodeFive}");
            errorSummaryAddendumList.Add($"The number of addresses not located in the API's database:  {countNonMatched}");
            errorSummaryAddendumList.Add($"WARNING FLAG:  The number of addresses not located in MARYLAND:  {flagForMarylandAddress}");

            //write the error file SUMMARY
            WriteToFile(errorSummaryAddendumList.ToArray(), ConfigurationFile.ErrorSummaryFileUri);

            // print the output records
            List<string> OutputStringList = new List<string>();

            

            foreach (var currentStudentRecord in StudentRecords.Values)
            {
                string outputString = "";

                // Columns follow the order of FileFormatOut.Values. An entry whose Name is not Id,
                // StandardDemographicString or GeoId adds nothing to the row.
                foreach (var outputFormatStructure in ConfigurationFile.FileFormatOut.Values)
                {
                    switch (outputFormatStructure.Name)
                    {
                        case "Id":
                            // FieldLength is stored as text, so int.Parse throws FormatException
                            // if the config holds a non-number. PadRight only pads: with length 6,
                            // Id 42 becomes 42 followed by four spaces, while a longer value is
                            // kept whole and shifts the later columns.
                            var idFieldLength = int.Parse(outputFormatStructure.FieldLength);
                            // Pad the RecordId Field to the configured length
                            outputString = outputString + currentStudentRecord.RecordId.PadRight(idFieldLength);
                            break;

                        case "StandardDemographicString":
                            var standardDemographicFieldLength = int.Parse(outputFormatStructure.FieldLength);
                            // Pad the studentAddress StandardDemographicString to the configured length
                            outputString = outputString + currentStudentRecord.studentAddress.StandardDemographicString.PadRight(standardDemographicFieldLength);
                            break;

                        case "GeoId":
                            var geoIdFieldLength = int.Parse(outputFormatStructure.FieldLength);
                            // Pad the GeoId string to the configured length; a record whose response
                            // could not be parsed has no result and gets blanks
                            outputString = outputString + (currentStudentRecord.geocodingResult?.GetGeographicId15 ?? string.Empty).PadRight(geoIdFieldLength);
                            break;
                    }
                }
                // One line per kept record, in dictionary order; duplicate rows produce no output
                // line.
                OutputStringList.Add(outputString);
            }

            // OutputFileName is evaluated here, so the file name carries the date at the moment of
            // writing. WriteToFile appends if that file already exists.
            WriteToFile(OutputStringList.ToArray(), Path.Combine(ConfigurationFile.OutputFileDirectory, ConfigurationFile.OutputFileName));

            // end

            // print performance metrics
            AppendToMessageBox(PrintPerformanceMetrics());

            // Sets the bar to full explicitly, which matters when there were no records and the
            // loop never reported progress.
            UpdateProgressBarAction(100.0);
        }

        /// <summary>
        /// The main entry point: it loads the config, then parses, batches, sends, merges and
        /// writes the reports. Because it is declared async void, the caller cannot await it, and
        /// an exception after the first await does not come back to the caller.
        /// </summary>
        public async void BatchFileStart(string pathToBatchFile, Action<double> UpdateProgressBarAction, Action<string> AppendToMessageBox)
        {

            // startTime is taken before the config files are read, so reading them counts toward
            // the reported processing time.
            startTime = DateTime.Now;
            // read the config file
            ConfigurationFile.ReadXmlFileFormat();


            // Must be set before CreateTempFiles, which reports through this field.
            this.AppendToMessageBox = AppendToMessageBox;
            string[] recordFromFile = File.ReadAllLines(pathToBatchFile);



            List<string> duplicatedKeyErrors = new List<string>();

            // Uses the same rule as the fallback: the first row with an Id is kept, and each later
            // row with that Id becomes a code 10 line.
            foreach (string addressRecord in recordFromFile)
            {
                // parse the string into a record object
                StudentRecord nextRecord = new StudentRecord(addressRecord);

                // return error if a duplicate unique record id is found
                if (!StudentRecords.ContainsKey(nextRecord.studentAddress.Id))
                {
                    StudentRecords.Add(nextRecord.studentAddress.Id, nextRecord);
                }
                else
                {
                    //send the errors to a list, then write to file at the end; have to append new info to the existing file
                    var keyError = $"{nextRecord.studentAddress.Id},10,Duplicate ID error on ROW NUMBER {nextRecord.RowNumber}";
                    duplicatedKeyErrors.Add(keyError);
                }
            }


            // break it up into x files and save to the Temp Files folder -- this IO code has been rewritten just to ensure that it processes in linear time 

            // FileInfo collection -- used for CRUD to get rid of .Exists and file path issues in-between
            var batchFilesCreated = CreateTempFiles(StudentRecords.Values);

            // call the API once for each file

            string rawHttpResponse = String.Empty;

            // The batches share 90 percent of the bar, and the last 10 is set at the end. For
            // example, 3 batches give 30 each, so the bar reads 30, 60 and 90, then 100. With zero
            // batches the double division yields infinity, but the loop then never runs.
            double progressCompletionPerFile = 90.0 / batchFilesCreated.Count;
            double progressionCompletion = 0;
            // The post-increment makes the first message say file #1.
            int fileNumWorkingOn = 1;
            bool batchProcessTimedOut = false;
            // A TaskCanceledException from any batch call abandons the whole batch pass, including
            // batches that were already answered.
            try
            {
                /* concept:  since it's async, we can "feed" the overrideable progress bar update action as it goes 
                 * (it'll show per-file (when multiple), and notes to the GUI interface as it goes
                 */
                foreach (FileInfo addressFile in batchFilesCreated)
                {
                    string addressBatchFilePath = addressFile.FullName;
                    AppendToMessageBox($"Processing file #{fileNumWorkingOn++}...");

                    // Responses are concatenated as raw text. They are split into lines only after
                    // every batch has returned.
                    rawHttpResponse += await UseMessengerService(addressBatchFilePath);

                    progressionCompletion += progressCompletionPerFile;
                    UpdateProgressBarAction(progressionCompletion);
                }
            }
            catch (TaskCanceledException)
            {
                batchProcessTimedOut = true;
                // The message box shows the switch, and the fallback then reports its own progress
                // from the start.
                AppendToMessageBox("Batch Process webservice call has timed out; the utility is falling back to the \"One Line Address Processing\".");
            }

            if (batchProcessTimedOut)
            {
                // The fallback is started without await. Being async void, it carries on by itself
                // while this method returns at once, so the final progress, messages and files
                // come from the fallback.
                BatchFileStartFallback(pathToBatchFile, UpdateProgressBarAction, AppendToMessageBox);
                return;
            }

            // Convert the content of each record to a GeocodingResult
            foreach (GeocodingResult geocodingResult in GeocodingResult.ConvertBatchTo(RemoveEscapeCharacters(rawHttpResponse)))
            {
                // Set the student record's GeocodingResult based off of the geocodingResult's RecordId property value
                // Each result is matched to its record through GetRecordId. That id must already
                // be a key in StudentRecords, or the indexer throws KeyNotFoundException.
                StudentRecords[geocodingResult.GetRecordId].geocodingResult = geocodingResult;
            }


            // 2022-02-17 -- new error print process; errorRecords property is now stored on addresses 
            // (since it was a rewrite previously, kept the same process as before and moved the property to within addresses;
            // little extra work and obeys SOC)
            List<string> errorStrings = new List<string>();
            // Same error-file layout as the fallback: a header, then per-record lines, then the
            // duplicate lines appended after them.
            errorStrings.Add("<Row ID>,<Error Code #>,<Error Message>");
            foreach (StudentRecord record in StudentRecords.Values)
            {
                // print the error messages
                if ((record.convertSuccessful != null) && (record.convertSuccessful == false))
                {
                    // if the BATCH solution failed for a specific record, convertSuccessful is NOT ASSIGNED and is still null
                    string convertMsg = $"{record.RecordId},6,Address not located in US Census Bureau API, OR there were multiple matching addresses.";
                    errorStrings.Add(convertMsg);                    
                }


                // move error printing out of the GeocodeResult object and into the main program so the 
                // export process is not being done in a constructor or in a data structure
                foreach (ErrorRecord error in record.studentAddress.errorRecords)
                {
                    //output the required values for future print
                    var errorString = $"{record.RecordId},{error.Code},{error.Message}";
                    errorStrings.Add(errorString);
                }
            }



            // make sure the directory exists first
            var tempFileDir = new DirectoryInfo(ConfigurationFile.TempFileDirectory);
            // Needed when no address was valid: no temp file was written, so the directories may
            // not exist yet when the error file is written.
            if (!tempFileDir.Exists)
            {
                tempFileDir.Create();
            }

            // write the error file at the end
            WriteToFile(errorStrings.ToArray(), ConfigurationFile.ErrorFileUri);

            // write the duplicated GUID error file messages, appending to the error file
            WriteToFile(duplicatedKeyErrors.ToArray(), ConfigurationFile.ErrorFileUri);

            //end total job processing time
            endTime = DateTime.Now;

            // write the error file SUMMARY
            List<string> errorsSummaryList = new List<string>();

            // sums
            errorsSummaryList.Add(PrintPerformanceMetrics());

            // The metrics block goes first. The error-code counts below are appended to the same
            // summary file.
            WriteToFile(errorsSummaryList.ToArray(), ConfigurationFile.ErrorSummaryFileUri);

            // loop through and find all the different error codes
            int countErrorCodeOne = 0;
            int countErrorCodeTwo = 0;
            int countErrorCodeThree = 0;
            int countErrorCodeFour = 0;
            int countErrorCodeFive = 0;
            int countNonMatched = 0;
            int flagForMarylandAddress = 0;

            //this loop is necessary because some addresses had more than one error code per record 
            foreach (StudentRecord addressRecord in StudentRecords.Values)
            {
                // do a flag IF for CONVERT SUCCESSFUL == FALSE
                // NOTE:  .CONVERTSUCESSFUL is a NULLABLE BOOLEAN, SO WE NEED TO CHECK:  1) does CONVERT SUCCESSFUL have a VALUE; if so, 2) what's the value?
                if (addressRecord.convertSuccessful.HasValue && addressRecord.convertSuccessful == false)
                {
                    countNonMatched++;
                }

                foreach (ErrorRecord currentErrorRecord in addressRecord.studentAddress.errorRecords)
                {
                    // Codes other than 1 to 5 and 8 match no case and are not counted.
                    switch (currentErrorRecord.Code)
                    {
                        case 1:
                            countErrorCodeOne++;
                            break;
                        case 2:
                            countErrorCodeTwo++;
                            break;
                        case 3:
                            countErrorCodeThree++;
                            break;
                        case 4:
                            countErrorCodeFour++;
                            break;
                        case 5:
                            countErrorCodeFive++;
                            break;
                        case 8:
                            flagForMarylandAddress++;
                            break;
                    }
                }
            }

            // print the total errors
            List<string> errorSummaryAddendumList = new List<string>();

            errorSummaryAddendumList.Add($"Improperly formatted unique record ID; must be an integer with one to six digits.  Number of errors of error code 1: {countErrorCodeOne}");
            errorSummaryAddendumList.Add($"Improperly formatted street address provided (incomplete, non-existent).  Number of errors of error code 2: {countErrorCodeTwo}");
            errorSummaryAddendumList.Add($"Improperly formatted city provided (incomplete, non-existent).  Number of errors of error code 3: {countErrorCodeThree}");
            errorSummaryAddendumList.Add($"Improperly formatted state abbreviation provided (incomplete, non-existent).  Number of errors of error code 4: {countErrorCodeFour}");
            errorSummaryAddendumList.Add($"Improperly formatted zip code provided (incomplete, non-existent).  Number of errors of error code 5: {countErrorCodeFive}");
            errorSummaryAddendumList.Add($"The number of addresses not located in the API's database:  {countNonMatched}");
            errorSummaryAddendumList.Add($"WARNING FLAG:  The number of addresses not located in MARYLAND:  {flagForMarylandAddress}");

            //write the error file SUMMARY
            WriteToFile(errorSummaryAddendumList.ToArray(), ConfigurationFile.ErrorSummaryFileUri);

            // print the output records
            List<string> OutputStringList = new List<string>();

            // Every row is 221 characters when its values fit: 6 for RecordId, 200 for
            // StandardDemographicString and 15 for the geographic id or blanks. The widths are
            // fixed here, whereas the fallback takes them from FileFormatOut.
            foreach (var currentStudentRecord in StudentRecords.Values)
            {
                string outputString = "";

                // apply padding
                outputString += currentStudentRecord.RecordId.PadRight(6);
                outputString += currentStudentRecord.studentAddress.StandardDemographicString.PadRight(200);

                // might not have a geocoded address
                if(currentStudentRecord.convertSuccessful != null && (bool) currentStudentRecord.convertSuccessful)
                {
                    // Only records with convertSuccessful true read geocodingResult. Null or false
                    // writes 15 spaces, so the column keeps its width.
                    outputString += currentStudentRecord.geocodingResult.GetGeographicId15.PadRight(15);
                }
                else
                {
                    // not geocoded; leave blanks
                    outputString += "".PadRight(15);
                }

                OutputStringList.Add(outputString);
            }

            // One line per kept record, in dictionary order, written to the date-stamped result
            // file in the output directory.
            WriteToFile(OutputStringList.ToArray(), Path.Combine(ConfigurationFile.OutputFileDirectory, ConfigurationFile.OutputFileName));

            // end

            // print performance metrics
            AppendToMessageBox(PrintPerformanceMetrics());

            UpdateProgressBarAction(100.0);
        }

        /// <summary>
        /// Sub-routine that splits the address batch files into smaller batches for processing;
        /// this speeds up and imporves reliability of the Messenger Module via using chunks of 100 addresses per call (instead of several thousand
        /// at a time, or even tens of thousands).
        /// </summary>
        /// <param name="studentRecordsCollection">The entire collection of 'StudentRecord' objects</param>
        /// <returns>fileInfo object collection indicating the paths to smaller, "batchized" addresses to for use by the Census Bureau API</returns>
        List<FileInfo> CreateTempFiles(IEnumerable<StudentRecord> studentRecordsCollection)
        {
            // for populating data to turn around and use the file system
            List<FileInfo> batchedFiles = new List<FileInfo>();

            // The queue holds a copy of the records in dictionary order, so dequeuing empties it
            // and not the dictionary.
            Queue<StudentRecord> studentRecordsQueue = new Queue<StudentRecord>(studentRecordsCollection);

            // Holds the addresses of the batch being filled. It is reused after each file is
            // written, because CreateTempFile has already turned them into lines by then.
            List<StudentAddress> currentBatch = new List<StudentAddress>();

            int batchCountTotal = 0;

            // Records whose address failed validation are skipped and never reach a temp file, so
            // the batch path gives them no geocodingResult. For example, with BatchSize 100 and
            // 250 valid records, files 1 and 2 hold 100 each and the leftover block below writes
            // file 3 with 50.
            while (studentRecordsQueue.TryDequeue(out StudentRecord currentStudent))
            {

                // filter out the addresses that had invalid formatting before creating temp files -- removes sending these to the CENSUS API
                // (saves time when instead of sending several points to the API only to have it skip them entirely, and reduces errors from 
                // properly formatted EXCEPTION test cases)
                if (currentStudent.studentAddress.StudentAddressValid)
                {
                    currentBatch.Add(currentStudent.studentAddress);

                    //this file will, after batchSize # of these loops, contain that many records ready for the HTTP messeneger to encode prior to sending the POST
                    if (currentBatch.Count == ConfigurationFile.BatchSize)
                    {
                        // start the count from 1 on the output file
                        batchedFiles.Add(new FileInfo(CreateTempFile(currentBatch, ++batchCountTotal)));

                        // .CLEAR() doesn't error when empty, so no "batchCount == 0" set to false is required; it only performs the 
                        // work when there's work to perform (when batchCount > 1)
                        currentBatch.Clear();
                    }
                }
            }

            // IF less than batch size is passed into the loop, need to catch the left-overs at the end
            if (currentBatch.Count > 0)
            {
                // start the count from 1 on the output file
                batchedFiles.Add(new FileInfo(CreateTempFile(currentBatch, ++batchCountTotal)));
                // Clearing here leaves the list empty for the next call, though this one returns
                // right after.
                currentBatch.Clear();
            }

            // Runs after every file is written, through the callback field set by the caller.
            AppendToMessageBox($"The input file was separated into {batchedFiles.Count} batches for processing, with each batch containing {ConfigurationFile.BatchSize}.");
            // return the file paths to processing
            return batchedFiles;
        }

        /// <summary>
        /// Routine to write a batch of addresses to a temp file
        /// Full file path example:  TempFileDirectory + $"PreppedFile{batchNum}.csv";
        /// </summary>
        /// <param name="studentAddresses">The addresses to be written to file</param>
        /// <param name="batchNum">The batch number used in the file name (see example above)</param>
        /// <returns>filePath</returns>
        private string CreateTempFile(List<StudentAddress> studentAddresses, int batchNum)
        {
            // Each line is Id,StreetAddress,City,State,Zip joined with commas. The values are
            // written as they are, without quotes, and there is no header line.
            List<string> lines = new List<string>();

            foreach (StudentAddress studentRecord in studentAddresses)
            {
                string line = String.Empty;

                // The Id is the first column, and GetRecordId on the batch results is used to look
                // records up again by it.
                line += studentRecord.Id + ",";
                line += studentRecord.StreetAddress + ",";
                line += studentRecord.City + ",";
                line += studentRecord.State + ",";
                line += studentRecord.Zip;

                lines.Add(line);
            }

            // make sure the directory exists first
            var tempFileDir = new DirectoryInfo(ConfigurationFile.TempFileDirectory);
            // Create makes any missing parent folders too, including OutputFileDirectory.
            if (!tempFileDir.Exists)
            {
                tempFileDir.Create();
            }


            // create a temp file
            var filePath = $"{ConfigurationFile.TempFileDirectory}PreppedFile{batchNum}.csv";
            // A file of this name left by an earlier run is removed, so the batch holds only this
            // run's addresses.
            File.Delete(filePath);
            WriteToFile(lines.ToArray(), filePath);


            return filePath;
        }

        private async Task<string> UseMessengerService(string addressFilePath)
        {
            // Benchmark and Vintage are read at call time, so overrides made before the run apply
            // to every batch.
            string response = await Messenger.SendBatchFile(addressFilePath, ConfigurationFile.Benchmark, ConfigurationFile.Vintage);

            // An empty response is only logged to the console. It is still returned, and it adds
            // nothing to the combined text.
            if (response.Length == 0)
            {
                System.Console.WriteLine("The geocoder did not return a successful response.  (HTTP Response Code is not between 200 and 299.)");
            }

            return response;
        }

        private string[] RemoveEscapeCharacters(string rawText)
        {
            // Turns each backslash-quote pair into a plain quote, then splits on line feeds and
            // drops empty pieces. For example, a two-line response ending in a line feed yields
            // two strings. Any carriage returns stay at the ends of the lines.
            return rawText.Replace("\\\"", "\"").Split("\n", StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Write any text passed to the method to a file; an existing file is appended to
        /// </summary>
        /// <param name="records">An array of strings to be written to file; uses the system newline character to ensure CRLF spacing</param>
        /// <param name="filePath">The full path of the file to write</param>
        private void WriteToFile(string[] records, string filePath)
        {
            // Exactly one branch writes. The using declaration disposes the writer at the end of
            // this if block, and after it the file exists, so the second check is false.
            if (File.Exists(filePath))
            {
                // file exists; append instead
                using StreamWriter writer = File.AppendText(filePath);

                foreach (string line in records)
                {
                    writer.WriteLine(line);
                }
            }

            // Reached only when the file was absent. An empty array still creates an empty file
            // here.
            if (!File.Exists(filePath))
            {
                using StreamWriter writer = File.CreateText(filePath);

                foreach (string line in records)
                {
                    // WriteLine ends each line with Environment.NewLine, so the last line also
                    // ends with a newline.
                    writer.WriteLine(line);
                }
            }
        }

        // adds the header row to a set of output records
        private string[] addHeaderRecord(string[] recordSet)
        {
            // The result is one element longer than the input: the header sits at index 0 and the
            // records are copied from index 1. For example, 3 records give 4 lines.
            string[] output = new string[recordSet.Length + 1];

            // 17 column names separated by a comma and a space.
            string headerRecord = "RECORD_ID, STREET_ADDRESS, CITY, STATE, ZIP_5, MATCH_STATUS, MATCH_STREET_ADDRESS, MATCH_CITY, MATCH_STATE, MATCH_ZIP_5, COORDINATES, TIGER_LINE_ID, TIGER_LINE_SIDE, STATE_CODE, COUNTY_CODE, TRACT_CODE, BLOCK_CODE";
            output[0] = headerRecord;

            recordSet.CopyTo(output, 1);

            return output;
        }

        /// <summary>
        /// Prints performance metrics after the main routine is finished
        /// </summary>
        private string PrintPerformanceMetrics()
        {


            string message = String.Empty;

            // See performance metrics
            if (!(endTime == null) && !(startTime == null))
            {
                TimeSpan? elapsedTime = endTime - startTime;

                // The elapsed time uses TimeSpan's default text; for example, ninety and a half
                // seconds shows as 00:01:30.5000000.
                var timingMessage = $"STARTED processing at {startTime} {myTimeZone.DisplayName}\nFINISHED processing at {endTime} {myTimeZone.DisplayName}\nPROCESSING TIME:  {elapsedTime.ToString()}";
                System.Console.WriteLine(timingMessage);
                message = message + timingMessage + "\n";

            }
            else
            {
                System.Console.WriteLine("ERROR:  Cannot calculate performance time due to NULL startTime and/or endTime.");
                // The text is kept so the summary file still gets a line in place of the timing.
                message = $"ERROR:  Cannot calculate performance time due to NULL startTime and/or endTime.\n";
            }

            // Counts the distinct Ids kept in StudentRecords. Duplicate rows are not included.
            string processedRecords = $"Number of records processed: {StudentRecords.Count}";
            System.Console.WriteLine(processedRecords);
            message = message + processedRecords + "\n";

            // loop to count success and fail conversions
            int correctConversionCount = 0;
            int failedConversionCount = 0;
            // A record counts as failed unless convertSuccessful is true, so records never sent or
            // never matched count as failed. For example, 7 true, 2 false and 1 null give 7
            // converted and 3 failed.
            foreach (StudentRecord record in StudentRecords.Values)
            {
                // the null check (instead of just "record.convertSuccessful") is necessary because convertSuccessful is a nullable boolean
                if (record.convertSuccessful != null && ((bool)record.convertSuccessful)) { correctConversionCount++; }
                else { failedConversionCount++; }
            }

            string numConverted = $"Records successfully converted:  {correctConversionCount.ToString()}\nRecords that failed conversion:  {failedConversionCount.ToString()}";
            System.Console.WriteLine(numConverted);
            message = message + numConverted;

            // The same text is printed to the console and returned to the caller, with no trailing
            // newline after the conversion counts.
            return message;
        }
    }
}
