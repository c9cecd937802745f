using System;

namespace SwdeFileModule
{
    public class RecordHeader
    {
        public string MBaseType;
        public string Code;
        public string Type;

        private string id;


        //decorated with _typeCode
        public string ID
        {
            // Type must be set first: a null Type throws, and one shorter than two characters
            // makes Substring throw. "17" with Type "RPXY" gives "17XY".
            set
            {
                //we set up the value with table type added at the END
                id = value + Type.Substring(2, Type.Length - 2);
            }
            get { return id; }
        }
        public string IDR;
        public string ST_OBJ;
    }
}
