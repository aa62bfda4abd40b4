using System.IO;

namespace EType.XmlMultiStream
{
    // SKELETON: the EType helper replaces this file
    public class ItemStream : MemoryStream
    {
    }
}
