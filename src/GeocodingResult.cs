/*
 * Turns one census geocoder result into a keyed set of fields, from either a quoted CSV row or a
 * single-lookup JSON document. It exposes the record id, provided address, match status, 15-digit
 * block code and a state test. Both constructors fill the same private dictionary keyed by the
 * column enum, and every property checks for its key first, so missing fields give empty strings
 * or false rather than exceptions. ConvertBatchTo runs the CSV constructor over each line of a
 * batch file. Records built from JSON carry only the record id, the match status and, on a match,
 * the full block code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace ConsoleCensusizer
{
    /// <summary>
    /// This class is responsible for handling the Census result for use with this application.
    /// Actually, the purpose for this class is to convert the Census Geocoding result (which should be csv) to a new class object.
    /// There is no point of using a single string for carrying the geocoding service's result csv file.
    /// For the single of convenience, we need to extract the collection of entries and perform any necessary operations to them.
    /// Any csv files that comes out of Census Geocoding service has 13 fields - each row is seperated by comma.
    /// So the way to convert would be a tokenizing process by converting .csv or the very big string to a proper collection.
    /// Such as an arry object of the csv string.
    /// NOTE: This object has to be declared as public because 'xaml loader' would complain that ConsoleCensusizer.GeocodingResult isn't public despite the fact it is public.
    /// </summary>
    public class GeocodingResult
    {
        /// <summary>
        /// Member values equal the zero-based position of each quoted value in a batch result row,
        /// and the CSV constructor relies on that order when it reads entries 0 to 11.
        /// </summary>
        public enum HeaderRecord 
        {
            RECORD_ID = 0,
            ADDRESS_PROVIDED = 1,
            MATCH_STATUS = 2,
            MATCH_PRECISION = 3,
            MATCHED_ADDRESS = 4,
            COORDINATES = 5,
            TIGER_LINE_ID = 6,
            TIGER_LINE_SIDE = 7,
            STATE_CODE = 8,
            COUNTY_CODE = 9,
            TRACT_CODE = 10,
            BLOCK_CODE = 11,
            FULL_GEO_ID = 12
        };

        /// <summary>
        /// Holds only the fields a constructor actually found, so a missing key is how the
        /// properties detect absent data; each key is added at most once per constructor, so
        /// Dictionary.Add never meets a duplicate.
        /// </summary>
        private Dictionary<HeaderRecord, string> factSet;

        /// <summary>
        /// This method is intended to parse JSON result of single match geocoding request entry.
        /// NO CHECKING IS DONE - assume the JSON record is pre-validated.
        /// NO CHECKING IS DONE = if one or more requirements are violated, it would throw uncaught exception.
        /// NOTE: For each single match request, we need to pass the record id since the serverless API doesn't care if the given request id was informative.
        /// </summary>
        /// <param name="jsonResult"></param>
        public GeocodingResult(JsonDocument jsonResult, string recordId)
        {
            //assume JSON is generated and deserialized by system.json library.
            factSet = new Dictionary<HeaderRecord, string>();
            // The id is stored before any JSON is read, so it is present even when the lookup
            // found no match.
            factSet.Add(HeaderRecord.RECORD_ID, recordId);

            JsonElement root = jsonResult.RootElement;
            // GetProperty throws KeyNotFoundException when "result" or "addressMatches" is absent,
            // so a malformed document fails here instead of producing a half-filled record.
            JsonElement result = root.GetProperty("result");
            JsonElement addressMatches = result.GetProperty("addressMatches");

            // An empty addressMatches array is the only route to "No_match"; when several matches
            // exist, only the first is read.
            if (addressMatches.GetArrayLength() > 0)
            {
                //if we have a match result, add them. Any other would add the match status as no match.
                //a single match result wouldn't have any nested result.
                JsonElement firstAddressMatch = addressMatches[0];
                JsonElement geographies = firstAddressMatch.GetProperty("geographies");
                // Indexes the "2020 Census Blocks" array and takes the GEOID of its first element,
                // which GetGeographicId15 later returns unchanged.
                JsonElement censusBlocks = geographies.GetProperty("2020 Census Blocks");
                JsonElement firstElementFromBlocks = censusBlocks[0];
                string fullGeoId = firstElementFromBlocks.GetProperty("GEOID").GetString();
                //not going to check null - since a matched record should contain this field.
                //but if it were null (parsing error)... then it would be uncaught exception. no way to report such error in passing.
                factSet.Add(HeaderRecord.MATCH_STATUS, "Match");
                factSet.Add(HeaderRecord.FULL_GEO_ID, fullGeoId);
            }
            else
            {
                //we do not know the exact reason why no match has been made.
                factSet.Add(HeaderRecord.MATCH_STATUS, "No_match");
            }
            return;
        }

        /// <summary>
        /// This method is intended to parse 13-column csv geocoding result.         
        /// </summary>
        /// <param name="record"></param>
        public GeocodingResult(string record)
        {
            factSet = new Dictionary<HeaderRecord, string>();
            // Splitting on double quotes puts quoted values at odd indexes and the separators
            // between them at even ones, so commas inside an address survive; "1","12 Main St,
            // Town","Match" splits into "", 1, ",", 12 Main St, Town, ",", Match, "" and the odd
            // positions hold the three fields.
            var entries = record.Split('\"');
            var meaningfulEntries = new List<string>();
            for (int i = 0; i < entries.Length; ++i)
            {
                if (i % 2 == 1) meaningfulEntries.Add(entries[i]);
            }
            // A no-match row carries only id, address and status, so the remaining columns are
            // read only when more than three quoted values exist; a line with no quotes adds
            // nothing and every property keeps its default.
            if (meaningfulEntries.Count > 0)
            {
                factSet.Add(HeaderRecord.RECORD_ID, meaningfulEntries[0]);
                factSet.Add(HeaderRecord.ADDRESS_PROVIDED, meaningfulEntries[1]);
                factSet.Add(HeaderRecord.MATCH_STATUS, meaningfulEntries[2]); //for convenience sake, it is easier to parse data with spaces instead of underscoring...
            }                
            if (meaningfulEntries.Count > 3)
            {
                factSet.Add(HeaderRecord.MATCH_PRECISION, meaningfulEntries[3]);
                factSet.Add(HeaderRecord.MATCHED_ADDRESS, meaningfulEntries[4]);
                factSet.Add(HeaderRecord.COORDINATES, meaningfulEntries[5]);
                factSet.Add(HeaderRecord.TIGER_LINE_ID, meaningfulEntries[6]);
                factSet.Add(HeaderRecord.TIGER_LINE_SIDE, meaningfulEntries[7]);
                factSet.Add(HeaderRecord.STATE_CODE, meaningfulEntries[8]);
                factSet.Add(HeaderRecord.COUNTY_CODE, meaningfulEntries[9]);
                factSet.Add(HeaderRecord.TRACT_CODE, meaningfulEntries[10]);
                // FULL_GEO_ID is never stored on this path; GetGeographicId15 rebuilds it from
                // these four parts instead.
                factSet.Add(HeaderRecord.BLOCK_CODE, meaningfulEntries[11]);
            }
            return;
        }

        /// <summary>
        /// This method accepts the entire original file and convert each line into a single list object.
        /// </summary>
        /// <param name="batchResults"></param>
        public static List<GeocodingResult> ConvertBatchTo(string[] batchResults)
        {
            // Lines are parsed independently and kept in input order, including lines that yielded
            // no fields, so list positions line up with the input array.
            var tempList = new List<GeocodingResult>();
            foreach(var result in batchResults) {
                var geocodingResult = new GeocodingResult(result);
                tempList.Add(geocodingResult);
            }
            return tempList;
        }

        public string GetRecordId
        {
            get
            {
                return (factSet.ContainsKey(HeaderRecord.RECORD_ID)) ? factSet[HeaderRecord.RECORD_ID] : string.Empty;
            }
        }

        public string GetProvidedAddress
        {
            get
            {
                return (factSet.ContainsKey(HeaderRecord.ADDRESS_PROVIDED)) ? factSet[HeaderRecord.ADDRESS_PROVIDED] : string.Empty;                
            }
        }
        public string GetGeographicId15
        {
            get
            {
                // A stored GEOID from a JSON lookup wins; otherwise the four CSV parts are joined,
                // so 24, 031, 001000 and 1015 give 240310010001015, and a record with neither
                // yields an empty string.
                if (factSet.ContainsKey(HeaderRecord.FULL_GEO_ID))
                {
                    return factSet[HeaderRecord.FULL_GEO_ID];
                }
                if (factSet.ContainsKey(HeaderRecord.STATE_CODE) && factSet.ContainsKey(HeaderRecord.COUNTY_CODE) && factSet.ContainsKey(HeaderRecord.TRACT_CODE) && factSet.ContainsKey(HeaderRecord.BLOCK_CODE))
                {
                    return factSet[HeaderRecord.STATE_CODE] + factSet[HeaderRecord.COUNTY_CODE] + factSet[HeaderRecord.TRACT_CODE] + factSet[HeaderRecord.BLOCK_CODE];
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// True when the record carries a match status of "Match".
        /// </summary>
        public bool convertSuccessful
        {
            get
            {
                if (factSet.ContainsKey(HeaderRecord.MATCH_STATUS))
                {
                    // Only the exact text "Match" counts, so "No_match" from the JSON path or any
                    // other status text gives false.
                    return (factSet[HeaderRecord.MATCH_STATUS] == "Match") ? true : false; // if MATCH_STATUS has this entry then yes, it is successful.
                }
                return false; //invalid data!!!
            }
        }

        /// <summary>
        /// Full FIPS code looks like: 24 031 001000 1015 - not including 'C'
        /// </summary>
        public bool IsInMaryland
        {
            get
            {
                if (factSet.ContainsKey(HeaderRecord.STATE_CODE))
                {
                    // Compares with the literal "24"; JSON-built records never store STATE_CODE,
                    // so they always report false even when matched.
                    return (factSet[HeaderRecord.STATE_CODE] == "24") ? true : false; // if STATE_CODE is 24 then the record is in Maryland.
                }
                return false; //invalid data!!!
            }
        }

        public string GetErrorRecord
        {
            get
            {
                // JSON-built records never store ADDRESS_PROVIDED, so for them this always returns
                // the fallback message.
                if (factSet.ContainsKey(HeaderRecord.RECORD_ID) && factSet.ContainsKey(HeaderRecord.ADDRESS_PROVIDED))
                    return $"Record ID that failed to convert: {GetRecordId}; Provided Address: {GetProvidedAddress}";
                return "Failed to retrieve error record.";
            }
        }

        /// <summary>
        /// Exposes the same dictionary the properties read, typed as read-only so callers cannot
        /// add or remove fields.
        /// </summary>
        public IReadOnlyDictionary<HeaderRecord, string> GetFactSet => factSet;

    }
}
