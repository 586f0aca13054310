/*
 * Checks the two parsing classes without any geocoder call. StudentAddress is tested on splitting
 * and validating one fixed-width row. GeocodingResult is tested on reading a quoted batch response
 * line or a one-line JSON answer. The error codes expected here are the ones the batch tests find
 * in Errors.txt.
 */
using System.Linq;
using System.Text.Json;
using Xunit;

namespace ConsoleCensusizer.Tests
{
    [Collection("Geocoder")]
    public class StudentAddressTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the field formats are read before every
        /// test.
        /// </summary>
        public StudentAddressTests() => ConfigurationFile.ReadXmlFileFormat();

        [Fact]
        public void GoodRowIsValidWithTrimmedFields()
        {
            var address = new StudentAddress(Geocoder.Row("42", "DEMO", "12B Main St", "Baltimore", "MD", "21201"));

            Assert.True(address.StudentAddressValid);
            Assert.Empty(address.errorRecords);
            Assert.Equal("42", address.Id);
            Assert.Equal("DEMO", address.StandardDemographicString);
            Assert.Equal("12B Main St, Baltimore, MD, 21201", address.OneLineAddress);
        }

        [Fact]
        public void RowOfTheWrongLengthKeepsItsIdAndIsInvalid()
        {
            // One extra space makes the row 294 characters long, and it is rejected with code 9
            // alone. The id and demographic string are still read, while the street stays null.
            var address = new StudentAddress(Geocoder.Row("42", "DEMO", "12 Main St", "Baltimore", "MD", "21201") + " ");

            Assert.False(address.StudentAddressValid);
            Assert.Equal("42", address.Id);
            Assert.Equal("DEMO", address.StandardDemographicString);
            Assert.Null(address.StreetAddress);
            Assert.Equal(new[] { 9 }, address.errorRecords.Select(e => e.Code));
        }

        [Fact]
        public void EachFailingFieldAddsItsCode()
        {
            // Every field fails here. "Main St" fails where "12B Main St" passes. The state is
            // also not MD, which adds warning 8 last. The expected list fixes the order in which
            // codes are added.
            var address = new StudentAddress(Geocoder.Row("abc", "", "Main St", "123", "1", "12"));

            Assert.False(address.StudentAddressValid);
            Assert.Equal(new[] { 1, 7, 2, 3, 4, 5, 8 }, address.errorRecords.Select(e => e.Code));
            Assert.Equal("Main St", address.errorRecords[2].ValueChecked);
        }

        [Fact]
        public void AddressOutsideMarylandIsOnlyWarned()
        {
            // Code 8 is only a warning: the row stays valid and still goes to the geocoder.
            var address = new StudentAddress(Geocoder.Row("7", "DEMO", "800 N French St", "Wilmington", "DE", "19801"));

            Assert.True(address.StudentAddressValid);
            Assert.Equal(new[] { 8 }, address.errorRecords.Select(e => e.Code));
        }
    }

    [Collection("Geocoder")]
    public class GeocodingResultTests
    {
        [Fact]
        public void BatchRowsGiveTheBlockIdOrNoMatch()
        {
            // The first line ends in a carriage return, as lines of a CRLF response do; its last
            // field must still read as 1015.
            var results = GeocodingResult.ConvertBatchTo(new[]
            {
                "\"1\",\"12 Main St, Town, MD, 21201\",\"Match\",\"Exact\",\"12 MAIN ST, TOWN, MD, 21201\",\"-76.6,39.3\",\"123\",\"L\",\"24\",\"031\",\"001000\",\"1015\"\r",
                "\"2\",\"9 Nowhere Rd, Town, MD, 21000\",\"No_Match\"",
            });

            Assert.Equal("1", results[0].GetRecordId);
            Assert.True(results[0].convertSuccessful);
            Assert.True(results[0].IsInMaryland);
            // The 15-digit id joins the last four fields: 24 + 031 + 001000 + 1015 =
            // 240310010001015.
            Assert.Equal("240310010001015", results[0].GetGeographicId15);
            Assert.Equal("2", results[1].GetRecordId);
            Assert.False(results[1].convertSuccessful);
            Assert.Equal("", results[1].GetGeographicId15);
            // A No_Match line yields an empty id and an error text with the record id and the
            // address as it was sent.
            Assert.Equal("Record ID that failed to convert: 2; Provided Address: 9 Nowhere Rd, Town, MD, 21000", results[1].GetErrorRecord);
        }

        [Fact]
        public void OneLineJsonGivesTheFirstMatchesGeoIdOrNoMatch()
        {
            // There are two matches, and only the first one's GEOID is taken.
            var matched = new GeocodingResult(JsonDocument.Parse(
                "{\"result\":{\"addressMatches\":[{\"geographies\":{\"2020 Census Blocks\":[{\"GEOID\":\"245100401001008\"}]}},{\"geographies\":{\"2020 Census Blocks\":[{\"GEOID\":\"999999999999999\"}]}}]}}"), "7");
            var unmatched = new GeocodingResult(JsonDocument.Parse("{\"result\":{\"addressMatches\":[]}}"), "8");

            Assert.Equal("7", matched.GetRecordId);
            Assert.True(matched.convertSuccessful);
            Assert.Equal("245100401001008", matched.GetGeographicId15);
            Assert.Equal("8", unmatched.GetRecordId);
            Assert.False(unmatched.convertSuccessful);
            Assert.Equal("", unmatched.GetGeographicId15);
        }
    }
}
