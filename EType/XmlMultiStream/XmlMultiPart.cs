using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EType.ErrorTrace;

namespace EType.XmlMultiStream
{
    /// <summary>
    /// One XML file holding named parts, each read and written through an ItemStream.
    /// The file is read by Open and written by Close.
    /// </summary>
    public class XmlMultiPart
    {
        private const string RootName = "XmlMultiPart";

        private const string PartName = "Part";

        private const string NameAttribute = "Name";

        private string _path;

        /// <summary>
        /// The parts' bytes by name, in the order they were added
        /// </summary>
        private readonly Dictionary<string, byte[]> _parts = new Dictionary<string, byte[]>();

        /// <summary>
        /// Open a profile, creating its folder. FileMode.Create (or CreateNew, Truncate) starts it
        /// empty; otherwise an existing file is read, and one that is not a profile throws an
        /// ETypeException; OpenOrCreate (or Append) starts a missing one empty.
        /// </summary>
        public static XmlMultiPart Open(string path, FileMode mode)
        {
            XmlMultiPart multiPart = new XmlMultiPart { _path = Path.GetFullPath(path) };
            Directory.CreateDirectory(Path.GetDirectoryName(multiPart._path));
            if (mode == FileMode.Create || mode == FileMode.CreateNew || mode == FileMode.Truncate ||
                mode != FileMode.Open && !File.Exists(multiPart._path))
            {
                return multiPart;
            }
            try
            {
                XElement root = XDocument.Load(multiPart._path).Root;
                if (root.Name != RootName)
                {
                    throw new InvalidDataException("The root is " + root.Name);
                }
                foreach (XElement part in root.Elements(PartName))
                {
                    multiPart._parts[(string)part.Attribute(NameAttribute)] = Convert.FromBase64String(part.Value);
                }
            }
            catch (Exception exception)
            {
                throw ETypeException.Trace("Not a reading profile: " + path, exception);
            }
            return multiPart;
        }

        public List<string> GetPartNames()
        {
            return _parts.Keys.ToList();
        }

        /// <summary>
        /// A stream on the bytes of a part, or null when there is no part of that name
        /// </summary>
        public ItemStream GetStream(string name)
        {
            byte[] bytes;
            return _parts.TryGetValue(name, out bytes) ? new ItemStream(this, name, bytes) : null;
        }

        /// <summary>
        /// A new, empty part on an empty stream; it replaces a part of the same name
        /// </summary>
        public ItemStream CreateStream(string name)
        {
            _parts[name] = new byte[0];
            return new ItemStream(this, name, _parts[name]);
        }

        /// <summary>
        /// Write the file with every part
        /// </summary>
        public void Close()
        {
            new XElement(RootName, _parts.Select(part => new XElement(PartName,
                new XAttribute(NameAttribute, part.Key), Convert.ToBase64String(part.Value)))).Save(_path);
        }

        /// <summary>
        /// Keep the bytes of a closed stream in its part
        /// </summary>
        internal void SetPart(string name, byte[] bytes)
        {
            _parts[name] = bytes;
        }
    }
}
