/*
 * Turns one fixed-width input row into an address plus a list of validation errors. The main
 * constructor slices each field at the start position and length given in
 * ConfigurationFile.FileFormatIn, trims it and tests it against a regex. Every failure appends an
 * ErrorRecord and clears StudentAddressValid. A row whose length differs from the sum of all
 * configured field lengths is marked invalid up front, and only its Id and demographic string are
 * read, if they fit. The other constructors just store the values they are given, and
 * OneLineAddress joins the parts into the single-line form sent to the geocoder.
 */
using System;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace ConsoleCensusizer
{
    public class StudentAddress
    {
        /// <summary>
        /// Each check is a regex, a message and a numeric code; when the regex finds no match, the
        /// message and code are copied into an ErrorRecord.
        /// </summary>
        private static Regex validateId = new Regex(@"^\d{1,6}$");
        static string validateIdFailed = "ID is not in a valid format.  Expected format:  Between 1 and 6 digits.";
        static int validateIdFailedCode = 1;

        /// <summary>
        /// Requires a leading house number, then up to three non-space characters (as in 12B or
        /// 12-A), then whitespace, then a word, as in 12B Main St.
        /// </summary>
        private static Regex validateStreetAddress = new Regex(@"^\d+\S{0,3}\s+[\S]+");
        static string validateStreetAddressFailed = "Street Address is not in a valid format.  Expected format:  <#> <Street Name> <Street Suffix>.";
        static int validateStreetAddressCode = 2;

        private static Regex validateCity = new Regex(@"[A-z]");
        static string validateCityFailed = "City is not in a valid format.";
        static int validateCityCode = 3;

        private static Regex validateState = new Regex(@"[A-z]{2}");
        static string validateStateFailed = "State code is invalid.  Expected format:  A two-letter state code.  Ex:  MD.";
        static int validateStateCode = 4;

        private static Regex validateZip = new Regex(@"\d{5}");
        static string validateZipFailed = "Zip code is invalid.  Expected format:  A five-digit zip code.  EX: 12345.";
        static int validateZipCode = 5;

        /// <summary>
        /// Any single character passes, so only an empty trimmed field fails.
        /// </summary>
        private static Regex validateStandardDemographicString = new Regex(@".");
        static string validatePiiStringFailed = "The standard demographic string is missing or not long enough.";
        static int PiiErrorCode = 7;


        /// <summary>
        /// Used as a warning, not an error: a State without MD adds a record but leaves
        /// StudentAddressValid unchanged.
        /// </summary>
        private static Regex AddressInMaryland = new Regex(@"MD");
        static string validateAddressInMarylandFailed = "Warning — The state listed for this address is outside Maryland.";
        static int OutOfStateCode = 8;

        static int RequiredRowLength = 301;
        static string MalformedRowErrorMessage = "This row of data does not have the correct length.";
        static int RowLengthErrorCode = 9;


        /// <summary>
        /// The parsing constructor sets this to true first and only ever clears it afterwards; the
        /// other constructors leave it at the default false.
        /// </summary>
        public bool StudentAddressValid { get; private set; }
        /// <summary>
        /// Returns a new array each time, so callers cannot add to the internal list.
        /// </summary>
        public ErrorRecord[] errorRecords
        {
            get { return errorRecordList.ToArray(); }
        }

        List<ErrorRecord> errorRecordList = new List<ErrorRecord>();

        public string Id { get; private set; }

        /// <summary>
        /// Left out when System.Text.Json serializes the address.
        /// </summary>
        [JsonIgnore]
        public string StandardDemographicString { get; private set; }
        public string StreetAddress { get; private set; }
        public string City { get; private set; }
        public string State { get; private set; }
        public string Zip { get; private set; }

        public StudentAddress(string content)
        {
            // Initialize class members.
            StudentAddressValid = true;
            // A row too short for the Id or the demographic string leaves them empty, not null, as
            // they key the record and fill the result row.
            Id = string.Empty;
            StandardDemographicString = string.Empty;
            // The expected row length is the sum of every configured field length; for example,
            // fields of 6, 200, 50, 30, 2 and 5 characters give 293.
            int currentRowLength = 0;
            foreach (ConfigurationFile.FileFormatElement dictionaryElement in ConfigurationFile.FileFormatIn.Values)
            {
                currentRowLength += int.Parse(dictionaryElement.FieldLength);
            }
            // Any mismatch, longer or shorter, takes this branch, so trailing padding counts
            // toward the length.
            if (content.Length != currentRowLength)
            {
                StudentAddressValid = false;

                // check ID
                int idStart = int.Parse(ConfigurationFile.FileFormatIn["Id"].StartPosition);
                int idLength = int.Parse(ConfigurationFile.FileFormatIn["Id"].FieldLength);
                // Id is parsed only if it fits, and the demographic string is tried only after
                // that, so a row too short for the Id records just the length error.
                if (content.Length >= idStart + idLength)
                {
                    this.Id = this.ParseField(content, idStart, idLength, validateId, validateIdFailed, validateIdFailedCode);
                    int standardDemographicStringEnd = int.Parse(ConfigurationFile.FileFormatIn["StandardDemographicString"].StartPosition) +
                        int.Parse(ConfigurationFile.FileFormatIn["StandardDemographicString"].FieldLength);
                    if (content.Length >= standardDemographicStringEnd)
                    {
                        this.StandardDemographicString = this.ParseField(content, int.Parse(ConfigurationFile.FileFormatIn["StandardDemographicString"].StartPosition),
                        int.Parse(ConfigurationFile.FileFormatIn["StandardDemographicString"].FieldLength), validateStandardDemographicString, validatePiiStringFailed, PiiErrorCode);
                    }
                }

                // If the Id was never parsed it is empty, so the label becomes Row # with no
                // number.
                ErrorRecord rowMalformedError = new ErrorRecord(string.Format("Row # {0}", this.Id), 
                    MalformedRowErrorMessage, RowLengthErrorCode);
                errorRecordList.Add(rowMalformedError);
            } else
            {
                // Fields are parsed in this order, and each failure adds its own record, so one
                // row can carry several errors.
                Id = ParseField(content, int.Parse(ConfigurationFile.FileFormatIn["Id"].StartPosition),
                    int.Parse(ConfigurationFile.FileFormatIn["Id"].FieldLength), validateId, validateIdFailed, validateIdFailedCode);

                StandardDemographicString = ParseField(content, int.Parse(ConfigurationFile.FileFormatIn["StandardDemographicString"].StartPosition),
                    int.Parse(ConfigurationFile.FileFormatIn["StandardDemographicString"].FieldLength), validateStandardDemographicString,
                    validatePiiStringFailed, PiiErrorCode);

                StreetAddress = ParseField(content, int.Parse(ConfigurationFile.FileFormatIn["StreetAddress"].StartPosition),
                    int.Parse(ConfigurationFile.FileFormatIn["StreetAddress"].FieldLength), validateStreetAddress,
                    validateStreetAddressFailed, validateStreetAddressCode);

                City = ParseField(content, int.Parse(ConfigurationFile.FileFormatIn["City"].StartPosition),
                    int.Parse(ConfigurationFile.FileFormatIn["City"].FieldLength), validateCity,
                    validateCityFailed, validateCityCode);

                State = ParseField(content, int.Parse(ConfigurationFile.FileFormatIn["State"].StartPosition),
                    int.Parse(ConfigurationFile.FileFormatIn["State"].FieldLength), validateState,
                    validateStateFailed, validateStateCode);

                Zip = ParseField(content, int.Parse(ConfigurationFile.FileFormatIn["Zip"].StartPosition),
                    int.Parse(ConfigurationFile.FileFormatIn["Zip"].FieldLength), validateZip, validateZipFailed, validateZipCode);
                 
                // This runs after State is set; an empty State also lacks MD and gets this warning
                // as well.
                ParseDataWarnings(State, AddressInMaryland, validateAddressInMarylandFailed, OutOfStateCode);
            }
        }

        /// <summary>
        /// Example: with startPos 0 and fieldLength 6, the row '  1234...' yields '1234' after
        /// trimming. If the row ends before startPos + fieldLength, the field comes back as an
        /// empty string and an error with a placeholder value is recorded.
        /// </summary>
        private string ParseField(string row, int startPos, int fieldLength, Regex validationRule, string errorMessage, int errorCode)
        {
            string field = string.Empty;
            if (row.Length >= startPos + fieldLength)
            {
                field = row.Substring(startPos, fieldLength);
                field = field.Trim();

                if (!validationRule.IsMatch(field))
                {
                    ErrorRecord fieldError = new ErrorRecord(field, errorMessage, errorCode);
                    errorRecordList.Add(fieldError);
                    StudentAddressValid = false;
                }
            } else
            {
                ErrorRecord rowLengthError = new ErrorRecord("Field is missing or not long enough.", errorMessage, errorCode);
                errorRecordList.Add(rowLengthError);
                StudentAddressValid = false;
            }
            return field;
        }

        /// <summary>
        /// Unlike ParseField, this neither slices the row nor clears StudentAddressValid; it only
        /// appends a warning record.
        /// </summary>
        private void ParseDataWarnings(string field, Regex validationRule, string errorMessage, int errorCode)
        {
            if (!validationRule.IsMatch(field))
            {
                ErrorRecord fieldWarning = new ErrorRecord(field, errorMessage, errorCode);
                errorRecordList.Add(fieldWarning);
            }
        }

        /// <summary>
        /// Stores the values exactly as given, with no validation and no error records.
        /// </summary>
        public StudentAddress(string Id, string StandardDemographicString, string StreetAddress, string City, string State, string Zip)
        {
            this.Id = Id;
            this.StandardDemographicString = StandardDemographicString;
            this.StreetAddress = StreetAddress;
            this.City = City;
            this.State = State;
            this.Zip = Zip;
        }

        /// <summary>
        /// Same as the six-argument form, but the demographic string is empty.
        /// </summary>
        public StudentAddress(string Id, string StreetAddress, string City, string State, string Zip)
        {
            this.Id = Id;
            StandardDemographicString = string.Empty;
            this.StreetAddress = StreetAddress;
            this.City = City;
            this.State = State;
            this.Zip = Zip;
        }

        /// <summary>
        /// Example: 12 Main St, Anytown, MD and 12345 become '12 Main St, Anytown, MD, 12345'; a
        /// null part is joined as empty text.
        /// </summary>
        public string OneLineAddress
        {
            get
            {
                return ""
                    + StreetAddress + ", "
                    + City + ", "
                    + State + ", "
                    + Zip;
            }
        }
    }
}
