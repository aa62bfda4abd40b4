using System;
using System.Collections.Generic;
using System.IO;

namespace EType.XmlMultiStream
{
    // SKELETON: the EType helper replaces this file
    public class XmlMultiPart
    {
        public static XmlMultiPart Open(string path, FileMode mode) { throw new NotImplementedException(); }
        public List<string> GetPartNames() { throw new NotImplementedException(); }
        public ItemStream GetStream(string name) { throw new NotImplementedException(); }
        public ItemStream CreateStream(string name) { throw new NotImplementedException(); }
        public void Close() { throw new NotImplementedException(); }
    }
}
