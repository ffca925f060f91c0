/*
 * Parses a blob's path and numeric id from a response dictionary, returning null when the
 * dictionary is null or either field is missing or has the wrong type.
 */
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services
{
    public class BlobDescription
    {
        public string Path { get; private set; }
        public int ID { get; private set; }

        public static BlobDescription CreateFromDataTree (IDictionary<string, object> dataTree)
        {
            if (dataTree != null)
            {
                string path;
                int id;
                if (dataTree.TryGetTypedValue("path", out path) && dataTree.TryGetTypedValue("id", out id))
                {
                    return new BlobDescription() { Path = path, ID = id };
                }
            }

            return null;
        }

        public override string ToString()
        {
            return string.Format("[BlobDescription: Path={0}, ID={1}]", Path, ID);
        }
    }
}
