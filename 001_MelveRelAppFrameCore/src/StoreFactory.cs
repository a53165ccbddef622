/*
 * Keeps typed values in memory and persists them as one binary file. OpenOrCreateBin builds a
 * BinDefaultStore and loads the named file, if any, into a concurrent dictionary of InnerContext
 * records. Each record is written as a one-byte-length type hash, a one-byte-length key, an
 * eight-byte payload length and a JSON payload. The file starts with such a record whose payload
 * is a SydevikFileHeader carrying the record count. Get and Set move values through JSON into and
 * out of the dictionary, and Store writes the header followed by every record back to disk.
 */
using MelveRel.AppFrame.Interface;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// Holds only the static factory and the nested store types; the private constructor keeps it
    /// from being instantiated.
    /// </summary>
    internal sealed class StoreFactory
    {
        private StoreFactory() { }
        /// <summary>
        /// An empty or omitted name gives a store that loads nothing, so its Store call needs an
        /// explicit path. A missing file is created empty, because File.Open is called with
        /// OpenOrCreate.
        /// </summary>
        public static IStoreService OpenOrCreateBin(String dbFileName = "")
        {
            var default_service = new BinDefaultStore(dbFileName);
            default_service.Open();
            return default_service;
        }

        /// <summary>
        /// The file is read once in Open and rewritten whole in Store, so changes made through Set
        /// exist only in memory until Store is called.
        /// </summary>
        private sealed class BinDefaultStore : IStoreService, IDisposable
        {
            #region 读写锁

            private ReaderWriterLockSlim lockSlim = new ReaderWriterLockSlim();

            #endregion 读写锁

            private String DbFileName = null;
            /// <summary>
            /// Maps each key to its record. Open and Set both overwrite on a duplicate key, so the
            /// record written last for a key wins.
            /// </summary>
            private System.Collections.Concurrent.ConcurrentDictionary<String, InnerContext> InnerPairs = null;

            /// <summary>
            /// 0: 兼容以前的解析方式 1: 用最新的解析方式
            /// </summary>
            public Int32 ParseWay { get; private set; } = 0;

            internal BinDefaultStore(String dbFileName)
            {
                this.DbFileName = dbFileName;

                this.InnerPairs = new System.Collections.Concurrent.ConcurrentDictionary<String, InnerContext>();
            }
            public Int32 Count { get { return InnerPairs.Count; } }

            /// <summary>
            /// Reads the header first and then up to Number records. When there is no header,
            /// blocks stays 0 and the loop loads nothing.
            /// </summary>
            public void Open()
            {
                if (!String.IsNullOrEmpty(DbFileName))
                {
                    this.InnerPairs.Clear();

                    FileStream fs = File.Open(DbFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete);

                    Int32 blocks = 0;
                    InnerContext inner;

                    // The test Position < Length - 1 needs at least two bytes. An empty new file
                    // skips header parsing and so ends up with no records.
                    if (fs.Position < fs.Length - 1)
                    {
                        #region 最新的格式化方式，解析头部用的

                        //读取头部
                        inner = InnerContext.Parse(fs);
                        if (inner != null)
                        {
                            //旧版格式
                            if (inner.Key == "PROJECTK-IND0-4FB3-8042-E85CFBA222CC")
                            {
                                // The header key decides ParseWay: the legacy key gives 0 and the
                                // current standard header id gives 1. Callers such as OpenBin
                                // branch on this value.
                                this.ParseWay = 0;
                            }
                            //2020 新格式化文件
                            else if (inner.Key == SydevikFileHeader.StandardHeader().Id)
                            {
                                this.ParseWay = 1;
                            }
                            else
                            {
                                // The stream is closed before throwing, so the caller gets
                                // StoreFileFormatMismatchException without a file handle left
                                // open.
                                fs.Close(); fs.Dispose();
                                throw new StoreFileFormatMismatchException();
                            }

                            // Number is the count Store wrote. For example, a project node, three
                            // business models and an image node give 1 + 3 + 1 = 5.
                            blocks = Deserialize<SydevikFileHeader>(inner.ValueContexts).Number;
                        }

                        #endregion
                    }

                    // Each pass consumes one record and decrements blocks even when parsing threw.
                    // A damaged record therefore still counts toward Number, and the loop ends
                    // after Number attempts or at the end of the data.
                    while (fs.Position < fs.Length - 1 && blocks > 0)
                    {
                        InnerContext context = null;
                        try
                        {
                            context = InnerContext.Parse(fs);
                        }
                        catch { }

                        if (context != null)
                        {
                            this.InnerPairs[context.Key] = context;
                            
                        }

                        blocks--;
                    }
                    fs.Close(); fs.Dispose();
                }
            }
            
            
            /// <summary>
            /// Returns false with default(T) in three cases: an empty key, an unknown key, or a
            /// payload that JSON cannot turn into T. The exception is only written to debug output.
            /// </summary>
            public Boolean Get<T>(string key, out T value)
            {
                try
                {
                    if (!String.IsNullOrEmpty(key))
                    {
                        if (this.InnerPairs.ContainsKey(key))
                        {
                            var inner_pair = this.InnerPairs[key];

                            // The payload is deserialized on every call, so each Get returns a new
                            // object unaffected by earlier results.
                            value = Deserialize<T>(inner_pair.ValueContexts);
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    Debug.WriteLine("反序列化失败...");
                }


                value = default(T);
                return false;
            }
            /// <summary>
            /// The value is serialized at call time, so later changes to it are not stored unless
            /// Set is called again. The record's type field is hashed from typeof(T), the declared
            /// generic type, not the runtime type.
            /// </summary>
            public Boolean Set<T>(String key, T value)
            {
                if (!String.IsNullOrEmpty(key))
                {
                    InnerContext inner = new InnerContext(typeof(T), this.Serialize(value));
                    inner.Key = key;

                    /* 当没有源数据时，要创建一个。 */
                    this.InnerPairs[key] = inner;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Records are built in memory and the target is replaced only once all are written; the header is written first
            /// with Number set to the record count so Open() knows how many records to read back.
            /// </summary>
            public Boolean Store(String dbFileName = "")
            {
                // An explicit name takes precedence over the name given at open time. With
                // neither, nothing is written and false is returned.
                var fileName = dbFileName;
                if (String.IsNullOrEmpty(fileName)) { fileName = this.DbFileName; }

                if (!String.IsNullOrEmpty(fileName))
                {
                    MemoryStream fs = new MemoryStream();

                    var header = SydevikFileHeader.StandardHeader(new FileInfo(fileName.ToLower()).Extension);

                    // Number must equal the number of records that follow, since Open reads back
                    // exactly that many.
                    header.Number = this.InnerPairs.Count;
                    /* 写头部 */
                    var inner = new InnerContext(typeof(SydevikFileHeader), Serialize(header));
                    // The header's key is the standard id, which is what Open compares against to
                    // set ParseWay to 1.
                    inner.Key = header.Id;

                    inner.Append(fs);

                    // Dictionary enumeration order is not defined, so record order in the file can
                    // vary. Open does not depend on it because it rebuilds the map by key.
                    foreach (var key in this.InnerPairs.Keys)
                    {
                        this.InnerPairs[key].Append(fs);
                    }

                    File.WriteAllBytes(fileName, fs.ToArray());
                    fs.Close();fs.Dispose();
                    return true;
                }

                return false;
            }
            /// <summary>
            /// Default values are skipped when writing, so such properties are absent from the JSON
            /// and read back as their type's default. A failed serialization yields an empty
            /// payload, which Append writes with length 0 and which later makes Get return false.
            /// </summary>
            private Byte[] Serialize(Object value)
            {
                try
                {
                    //JsonSerializer
                    var json_settings = new System.Text.Json.JsonSerializerOptions()
                    {
                        WriteIndented = false,
                        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault
                    };

                    return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(value, json_settings);
                }
                catch (Exception) { return new Byte[] { }; }
            }
            /// <summary>
            /// Uses default System.Text.Json options, so JSON property names must match the type's
            /// property names exactly, including case.
            /// </summary>
            private T Deserialize<T>(Byte[] bytes)
            {
                return System.Text.Json.JsonSerializer.Deserialize<T>(bytes);
            }

            /// <summary>
            /// Clears only the in-memory records. No file stays open between calls, because Open
            /// closes its stream before returning.
            /// </summary>
            public void Dispose()
            {
                this.InnerPairs?.Clear();
            }
        }
        /// <summary>
        /// 存储实体
        /// </summary>
        [Serializable]
        private sealed class InnerContext
        {
            /// <summary>
            /// The type field is the uppercase hex MD5 of the type's full name: 32 characters,
            /// which fits the one-byte length Append writes.
            /// </summary>
            internal InnerContext(Type type)
            {
                this.TypeName = CalcNewKey(type.FullName);
            }
            internal InnerContext(Type type, Byte[] bytes)
            {
                this.TypeName = CalcNewKey(type.FullName);
                this.ValueContexts = bytes;
            }
            /// <summary>
            /// Reads one record in the layout Append writes. A field whose bytes cannot be read in
            /// full is left null, and the stream still advances past whatever was read.
            /// </summary>
            internal InnerContext(Stream stream)
            {
                if (stream != null && stream.CanRead)
                {
                    //1. 保存位置
                    this.Position = stream.Position;

                    //2. 读类型标识
                    Int32 nlen = System.Convert.ToInt32(stream.ReadByte());
                    // ReadByte returns -1 at the end of the stream, so a value of 0 or less skips
                    // the name. A length of 0 is also how Append writes an empty name.
                    if (nlen > 0)
                    {
                        //读数据
                        Byte[] nbuffer = new Byte[nlen];                        
                        if (stream.Read(nbuffer, 0, nlen) == nlen)
                        {
                            this.TypeName = GetValue(nbuffer, Encoding.UTF8);
                        }
                    }

                    //5. 读键值标识
                    Int32 klen = System.Convert.ToInt32(stream.ReadByte());
                    if (klen > 0)
                    {
                        Byte[] kbuffer = new Byte[klen];
                        if (stream.Read(kbuffer, 0, klen) == klen)
                        {
                            this.Key = GetValue(kbuffer, System.Text.Encoding.UTF8);
                        }
                    }

                    //6. 读序列化数据
                    /*  固定8个字节，数据长度；再是具体数据 */
                    Byte[] vlenBuffer = new Byte[8];
                    stream.Read(vlenBuffer, 0, vlenBuffer.Length);
                    // BitConverter uses the machine's byte order, which matches what Append writes
                    // on the same architecture.
                    Int64 vlen = System.BitConverter.ToInt64(vlenBuffer, 0);

                    // A length larger than the bytes remaining, as in a truncated file, moves the
                    // stream to its end so the caller's loop stops. ValueContexts then stays null,
                    // and Get on that key returns false.
                    if (vlen > 0 && stream.CanSeek && vlen > stream.Length - stream.Position)
                    {
                        stream.Seek(0, SeekOrigin.End);
                    }
                    else if (vlen > 0)
                    {
                        Byte[] bytes = new Byte[vlen];
                        if (stream.Read(bytes, 0, bytes.Length) == vlen)
                        {
                            this.ValueContexts = bytes;
                        }
                    }
                }
            }

            /// <summary>
            /// Offset in the source stream where this record began; it is set only by the stream
            /// constructor.
            /// </summary>
            public Int64 Position { get; set; }
            public String TypeName { get; private set; }
            public Byte[] ValueContexts { get; private set; }
            public String Key { get; internal set; }

            /// <summary>
            /// Treats the payload as GBK text, separate from the JSON path the store uses. Reading
            /// with any key other than Key returns an empty string.
            /// </summary>
            public String this[String key]
            {
                get
                {
                    if (key == this.Key)
                    {
                        return this.GetValue(ValueContexts, System.Text.Encoding.GetEncoding("GBK"));
                    }

                    return String.Empty;
                }
                set
                {
                    this.Key = key;

                    this.ValueContexts = this.GetBytes(value, System.Text.Encoding.GetEncoding("GBK"));
                }
            }
            private Byte[] GetBytes(String value, Encoding encoding)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    return encoding.GetBytes(value);
                }
                return new Byte[] { };
            }
            private String GetValue(Byte[] bytes, Encoding encoding)
            {
                if (bytes != null && bytes.Length > 0)
                {
                    return encoding.GetString(bytes);
                }
                return String.Empty;
            }

            /// <summary>
            /// Writes one record. For example, a 32-character type hash, a 10-byte key and a
            /// 100-byte payload take 1 + 32 + 1 + 10 + 8 + 100 = 152 bytes. A name or key longer
            /// than 255 UTF-8 bytes makes Convert.ToByte throw OverflowException.
            /// </summary>
            public void Append(Stream stream)
            {
                if (stream != null && stream.CanWrite)
                {
                    //1. 写类型标识
                    Byte[] nbuffer = this.GetBytes(this.TypeName, Encoding.UTF8);
                    stream.WriteByte(System.Convert.ToByte(nbuffer.Length));
                    stream.Write(nbuffer, 0, nbuffer.Length);

                    //2. 写键值标识
                    Byte[] kbuffer = this.GetBytes(this.Key, Encoding.UTF8);
                    stream.WriteByte(System.Convert.ToByte(kbuffer.Length));
                    stream.Write(kbuffer, 0, kbuffer.Length);

                    //3. 写序列化数据
                    Byte[] vbuffer = this.ValueContexts ?? new Byte[] { };
                    Byte[] vlenBuffer = BitConverter.GetBytes((Int64)vbuffer.Length);
                    stream.Write(vlenBuffer, 0, vlenBuffer.Length);

                    stream.Write(vbuffer, 0, vbuffer.Length);

                    stream.Flush();
                }
            }

            /// <summary>
            /// Always returns an object; an unreadable record appears as null fields rather than as
            /// null.
            /// </summary>
            public static InnerContext Parse(Stream stream)
            {
                return new InnerContext(stream);
            }

            /// <summary>
            /// Converts the 16-byte MD5 digest into 32 uppercase hex characters. A null or empty
            /// name gives an empty string, which Append writes as length 0.
            /// </summary>
            private String CalcNewKey(String inValue)
            {
                if (!String.IsNullOrEmpty(inValue))
                {
                    Byte[] bytes = System.Text.Encoding.Default.GetBytes(inValue);

                    using (MD5 md5 = MD5.Create())
                    {
                        Byte[] md5Value = md5.ComputeHash(bytes);

                        //将二进制格式转换为16进制
                        String md5hex = System.BitConverter.ToString(md5Value).Replace("-", "");
                        return md5hex;
                    }

                }
                return String.Empty;
            }
        }

        /// <summary>
        /// The store serializes this type with System.Text.Json, so the MessagePack attributes have
        /// no effect on the stored form.
        /// </summary>
        [Serializable]
        [MessagePack.MessagePackObject(keyAsPropertyName:false)]
        internal sealed class SydevikFileHeader
        {
            public SydevikFileHeader()
            {

            }
            [MessagePack.Key(0)]
            /// <summary>
            /// 本文件类型标识ID
            /// </summary>
            public String Id { get; set; }
            [MessagePack.Key(1)]
            /// <summary>
            /// 此文件版本，和软件不是一个版本号码， 仅指读取次流所需软件最低版本
            /// </summary>
            public String Version { get; set; }
            [MessagePack.Key(2)]
            /// <summary>
            /// 本文件简单说明
            /// </summary>
            public String Description { get; set; }
            [MessagePack.Key(3)]
            /// <summary>
            /// 作者
            /// </summary>
            public String Author { get; set; }
            [MessagePack.Key(4)]
            /// <summary>
            /// 本文件包含了多少个对象模型，ProjectService 也算一个。
            /// </summary>
            public Int32 Number { get; set; }

            /// <summary>
            /// Returns a new header with Number 0 on each call. Open compares stored files against
            /// this Id, so changing it makes files written with the current Id fail with
            /// StoreFileFormatMismatchException.
            /// </summary>
            public static SydevikFileHeader StandardHeader(String fileExtender = "")
            {
                var header = new SydevikFileHeader()
                {
                    /* 一次性标识符，别和其它文件搞重复咯 >_< */
                    Id = "PROJECTK-INFO-Qualera-VER35-20220606",

                    //两位小数的版本号
                    Version = "3.0",

                    //文件的一些描述
                    Description = "这是示例公司MelveRel1.0产品V35的工程文件！",

                    //作者
                    Author = "www.vendor.example",

                    //总对象个数
                    Number = 0
                };

                return header;
            }
        }
    }
}
