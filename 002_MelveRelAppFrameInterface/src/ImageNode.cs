/*
 * Stores images as Base64 strings in the Images dictionary, which is the only member MessagePack
 * serializes. AddImage encodes bytes on the way in, and the string indexer decodes on the way out,
 * returning a new array on each read.
 */
using MessagePack;
using System;
using System.Collections.Generic;
namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 图片节点
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    public sealed class ImageNode
    {
        public ImageNode()
        {
            Images = new Dictionary<string, string>();
        }

        [Key(0)]
        public Dictionary<string, string> Images { get; set; }

        #region 构造
        public byte[] this[string key]
        {
            get
            {
                // A null or empty key, a missing key or empty stored text all yield null. Stored
                // text that is not valid Base64 makes Convert.FromBase64String throw
                // FormatException.
                if (!string.IsNullOrEmpty(key) && Images.ContainsKey(key))
                {
                    string value = Images[key];
                    if (!string.IsNullOrEmpty(value))
                    {
                        return this.ToImage(value);
                    }
                }
                return null;
            }
        }

        public void AddImage(string key, byte[] value)
        {
            // Null or empty keys are ignored without any error.
            if (!string.IsNullOrEmpty(key))
            {
                // Null bytes mean remove: the entry is deleted, and a missing key is not an error.
                if (value == null)
                {
                    if (Images.ContainsKey(key))
                    {
                        Images.Remove(key);
                    }
                }
                else
                {
                    // For example, bytes {1,2,3} are stored as "AQID". An empty array is stored as
                    // "" and later reads back as null, not as an empty array.
                    string value2 = Convert.ToBase64String(value);
                    Images[key] = value2;
                }
            }
        }
        private string ToBase64(byte[] image)
        {
            return Convert.ToBase64String(image);
        }
        private byte[] ToImage(string imageBase64)
        {
			byte[] array = Convert.FromBase64String(imageBase64);
			return array;
        }
        #endregion
    }
}
