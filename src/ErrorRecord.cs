/*
 * Defines an immutable value for one validation failure: the value checked, its message and a
 * numeric code that BatchFile writes to the error file and tallies in the summary.
 */
namespace ConsoleCensusizer
{
    public struct ErrorRecord
    {
        public string ValueChecked { get; private set; }

        public string Message { get; private set; }
        
        public int Code { get; private set; }

        // had to use a constructor to pass in non-static types
        public ErrorRecord(string ValueChecked, string Message, int Code)
        {
            this.ValueChecked = ValueChecked;
            this.Message = Message;
            this.Code = Code;
        }
    }
}
