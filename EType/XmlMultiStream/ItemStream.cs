using System.IO;

namespace EType.XmlMultiStream
{
    /// <summary>
    /// A readable, writable and seekable stream on a part of an XmlMultiPart; its bytes stay in
    /// the part when it is closed
    /// </summary>
    public class ItemStream : MemoryStream
    {
        private readonly XmlMultiPart _owner;

        private readonly string _name;

        internal ItemStream(XmlMultiPart owner, string name, byte[] bytes)
        {
            Write(bytes, 0, bytes.Length);
            Position = 0;
            _owner = owner;
            _name = name;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _owner.SetPart(_name, ToArray());
            }
            base.Dispose(disposing);
        }
    }
}
