/*
 * Parses a single-address geocoder JSON response and copies the block code and its parts from the
 * first address match into read-only properties. All work runs in the constructor: the string
 * overload parses the text and forwards to the document overload. That overload walks result,
 * addressMatches, geographies and "Census Blocks" and reads six string fields. A missing property
 * or an empty match list throws during construction, so no instance is left with only some fields
 * read.
 */
using System.Text;
using System.Text.Json;

namespace ConsoleCensusizer
{
    /// <summary>
    /// Tokenizing process for JSON returned from API.
    /// </summary>
    public class JsonHandler
    {
        public JsonDocument jsonDocument {get; private set;}
        public string GeographicId { get; private set; }
        public string State { get; private set; }
        public string County { get; private set; }
        public string CensusTract { get; private set; }
        public string CensusBlockGroup { get; private set; }
        public string CensusBlock { get; private set; }

        public JsonHandler(string rawJsonText) : this(JsonDocument.Parse(rawJsonText))
        {

        }

        public JsonHandler(JsonDocument jsonDocument)
        {
            this.jsonDocument = jsonDocument;
            //get to the: {"result":{"addressMatches":[{"geographies":{"Census Blocks":
            //actually, assume this under is the only exist section of this JSON to make our porpose easier...
            var root = jsonDocument.RootElement;
            var resultElements = root.GetProperty("result");
            var addressMatches = resultElements.GetProperty("addressMatches");
            //now, addressMatches is an array element...constructed like:  "addressMatches":[{"geographies":{"Census Blocks": ....
            var enumeratedCounter = 0;
            // The buffer is sized from GetArrayLength, so the counter cannot overrun it; when the
            // array is empty, reading index 0 below throws IndexOutOfRangeException.
            var capturedJsonObjects = new JsonElement[addressMatches.GetArrayLength()];
            foreach (var addressMatches_jsonObject in addressMatches.EnumerateArray())
                capturedJsonObjects[enumeratedCounter++] = addressMatches_jsonObject;
            var location = capturedJsonObjects[0]; //first entry
            var geoCensusBlockLocationData = location.GetProperty("geographies");
            // "Census Blocks" is an array of objects; the GEOID, STATE, COUNTY, TRACT, BLKGRP and
            // BLOCK fields are taken from its first entry.
            var censusBlockInfo = geoCensusBlockLocationData.GetProperty("Census Blocks")[0];
            GeographicId = censusBlockInfo.GetProperty("GEOID").GetString();
            State = censusBlockInfo.GetProperty("STATE").GetString();
            County = censusBlockInfo.GetProperty("COUNTY").GetString();
            CensusTract = censusBlockInfo.GetProperty("TRACT").GetString();
            CensusBlockGroup = censusBlockInfo.GetProperty("BLKGRP").GetString();
            CensusBlock = censusBlockInfo.GetProperty("BLOCK").GetString();
        }

        
    }
}
