/*
 * Pairs a parsed address with the geocoding result attached to it later, and gives each record a
 * sequence number from a counter shared by the whole process, starting at 0 in creation order.
 */
using System;
using System.Text.Json;

namespace ConsoleCensusizer
{
    public class StudentRecord
    {
        /// <summary>
        /// Shared by all instances and never reset, so the numbers keep rising across every file
        /// processed in one run.
        /// </summary>
        private static int MaxInstanceId = 0;

        public int RowNumber { get; private set; }

        public StudentAddress studentAddress { get; private set; }
        public GeocodingResult geocodingResult { get; set; }


        /// <summary>
        /// Null means no geocoding result has been attached yet, which is distinct from a result
        /// that failed.
        /// </summary>
        public bool? convertSuccessful
        {
            get 
            {
                if (geocodingResult != null)
                {
                    return geocodingResult.convertSuccessful;
                } else
                {
                    return null;
                }
            }
        }

        // This is supplied by the user and pulled from the input file
        public string RecordId
        {
            get
            {
                // Returns empty text rather than null when the row had no parsed Id.
                if (!string.IsNullOrEmpty(studentAddress.Id))
                {
                    return studentAddress.Id;
                } else
                {
                    return String.Empty;
                }
            }
        }

        public StudentRecord(string unparsedRow)
        {
            studentAddress = new StudentAddress(unparsedRow);
            RowNumber = MaxInstanceId;
            MaxInstanceId++;
        }

        public StudentRecord(StudentAddress studentAddress)
        {
            this.studentAddress = studentAddress;
            RowNumber = MaxInstanceId;
            MaxInstanceId++;
        }

        public Tuple<int, StudentRecord> GetDictionaryEntry() { return new Tuple<int, StudentRecord>(RowNumber, this); }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
