/*
 * Writes a graph of IPersistable objects to a gzip-compressed binary file: first a version string,
 * then for each root an object block followed by blocks for the objects it newly reaches. Each
 * runtime type gets a TypeHandler, which on creation turns the type's marked fields and properties
 * into a fixed, name-sorted list of write actions. References between persistable objects are
 * stored as integer IDs. An object first met through a reference is queued and written after the
 * current block, so its body appears once. Type codes and object IDs are state of one Serializer
 * and only mean something within the file it writes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Reflection;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using System.Linq;
using log4net.Repository.Hierarchy;
using System.IO;
using System.IO.Compression;
using Telmetra.StarDynasties.Engine.Persistence;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Persistence
{
    /// <summary>
    /// Instances exist only inside the static Persist call, which creates one per file, so type
    /// codes and object IDs restart with each file.
    /// </summary>
    class Serializer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Serializer));

        /// <summary>
        /// Written in place of a type code to mark a null, which is why handler type codes start at
        /// 1.
        /// </summary>
        public const short NullTypeCode = 0;

        private readonly BinaryWriter BinaryWriter;
        private readonly Dictionary<Type, TypeHandler> TypeHandlerDictionary = new Dictionary<Type, TypeHandler>();
        /// <summary>
        /// Holds every object that has an ID, roots included; being in it is what keeps an object
        /// from being queued or written twice.
        /// </summary>
        private readonly Dictionary<IPersistable, int> ObjectDictionary = new Dictionary<IPersistable, int>();
        /// <summary>
        /// Objects that got an ID through a reference but whose block is not written yet; drained
        /// first-in-first-out after each root.
        /// </summary>
        private readonly Queue<IPersistable> ObjectsToPersist = new Queue<IPersistable>();

        private int NextObjID = 0;
        private short NextTypeCode;

        /// <summary>
        /// Writes the version, then each root in array order, into a new or truncated file; a null
        /// entry in objArr becomes a lone NullTypeCode.
        /// </summary>
        public static void Persist(string filename, Version fileVersion, params IPersistable[] objArr)
        {
            using (var fileStream = File.Open(filename, FileMode.Create))
            {
                using (var gzipStream = new GZipStream(fileStream, CompressionMode.Compress))
                {
                    using (var bufferedStream = new BufferedStream(gzipStream, 1024 * 1024 - 1)) // ~1MB
                    {
                        var serializer = new Serializer(bufferedStream, fileVersion);
                        foreach (var obj in objArr)
                        {
                            serializer.Persist(obj);
                        }

                        // Closing the buffered stream flushes its pending bytes into the gzip
                        // stream and closes that stream as well, before the enclosing using blocks
                        // dispose the rest.
                        bufferedStream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// The version string, length-prefixed by BinaryWriter, precedes every object block.
        /// </summary>
        private Serializer(Stream outputStream, Version fileVersion)
        {
            BinaryWriter = new BinaryWriter(outputStream);
            BinaryWriter.Write(fileVersion.ToString());
            NextTypeCode = 1; // 0 is the NullType
        }

        /// <summary>
        /// Writes one root, then every object first reached from it. Example: root A gets ID 0; if
        /// A refers to B and C, they get IDs 1 and 2 and are queued, so the blocks appear as A, B,
        /// C, and a later reference from B back to A just writes ID 0.
        /// </summary>
        private void Persist(IPersistable obj)
        {
            if (obj == null)
            {
                BinaryWriter.Write(NullTypeCode);
                return;
            }

            // A root that already has an ID was reached from an earlier root, or was passed twice,
            // so its block is already written or queued.
            if (ObjectDictionary.ContainsKey(obj))
            {
                throw new InvalidOperationException("Cannot persist a root object (" + obj.ToString() + ") as it has already been referenced from the graph of another root object");
            }
            else
            {
                // Roots take the next ID just as referenced objects do, so IDs match the order in
                // which non-null blocks are written.
                ObjectDictionary[obj] = NextObjID++;
            }

            WriteObjectBlock(obj);

            // use a queue instead of recursion as we could end up stack overflowing if we're serializing a big list of objects one after another
            while (ObjectsToPersist.Count > 0)
            {
                WriteObjectBlock(ObjectsToPersist.Dequeue());
            }
        }

        /// <summary>
        /// A block is the type header followed by the values from that type's cached actions; no ID
        /// is written, since IDs follow block order.
        /// </summary>
        private void WriteObjectBlock(IPersistable obj)
        {
            if (obj == null)
            {
                BinaryWriter.Write(NullTypeCode);
                return;
            }

            var typeData = GetTypeData(obj.GetType());
            typeData.WriteObjectTypeHeader();
            typeData.Serialize(obj);
        }

        /// <summary>
        /// The next type code is assigned when a handler is created. Codes therefore follow
        /// creation order, which includes declared member types, such as object, that may never get
        /// a header in the file.
        /// </summary>
        private TypeHandler GetTypeData(Type type)
        {
            TypeHandler typeData;
            if (!TypeHandlerDictionary.TryGetValue(type, out typeData))
            {
                typeData = new TypeHandler(this, type, NextTypeCode++);
                // The handler is stored before its actions are built, so a type whose members
                // refer to itself finds this handler instead of recursing without end.
                TypeHandlerDictionary[type] = typeData;
                typeData.CacheSerializationActions();
            }
            return typeData;
        }

        /// <summary>
        /// Returns the existing ID, or assigns the next one and queues the object so its block is
        /// written before the current root's Persist returns.
        /// </summary>
        private int GetObjectID(IPersistable obj)
        {
            int refID;
            if (!ObjectDictionary.TryGetValue(obj, out refID))
            {
                refID = NextObjID++;
                ObjectDictionary[obj] = refID;
                ObjectsToPersist.Enqueue(obj);
            }
            return refID;
        }

        /// <summary>
        /// Walks up the base-type chain with DeclaredOnly at each level, which also collects
        /// private fields of base classes. The derived type's fields come first, and the walk ends
        /// after object, whose BaseType is null.
        /// </summary>
        public static IEnumerable<FieldInfo> GetAllInstanceFields(Type t)
        {
            if (t == null)
            {
                return Enumerable.Empty<FieldInfo>();
            }

            var flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return t.GetFields(flags).Concat(GetAllInstanceFields(t.BaseType));
        }

        public static IEnumerable<PropertyInfo> GetAllInstanceProperties(Type t)
        {
            if (t == null)
            {
                return Enumerable.Empty<PropertyInfo>();
            }

            var flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            return t.GetProperties(flags).Concat(GetAllInstanceProperties(t.BaseType));
        }

        /// <summary>
        /// Per-type state for one Serializer: the type code, whether the type's name is already in
        /// the file, and, for IPersistable types, the ordered actions that write the marked
        /// members.
        /// </summary>
        private class TypeHandler
        {
            private static readonly ILog Log = LogManager.GetLogger(typeof(TypeHandler));

            private readonly Serializer Serializer;
            private readonly Type Type;
            private readonly short TypeCode;
            private bool IsIdentifiedInFile = false;
            private bool IsGenericIEnumerable;
            private bool IsSerializableType;

            private static bool IsIPersistableSlow(Type type)
            {
                // GetInterfaces also returns interfaces inherited through base classes, so derived
                // classes match.
                return type != null && (type == typeof(IPersistable) || type.GetInterfaces().Contains(typeof(IPersistable)));
            }

            private static bool IsGenericIEnumerableSlow(Type type)
            {
                // Only the constructed interface IEnumerable<T> matches; a List<T> or an array
                // does not.
                return type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>);
            }

            private static bool IsSerializableTypeSlow(Type type)
            {
                // Decides whether the catch-all branch of GetSerializationAction may write a
                // runtime value. For a non-nullable type, GetUnderlyingType gives null, so that
                // recursive term is false.
                return type != null && (type == typeof(int) || type == typeof(long) || type == typeof(string) || type == typeof(bool) || type == typeof(float) || type == typeof(double)
                        || type.IsEnum || IsSerializableTypeSlow(Nullable.GetUnderlyingType(type)) || type == typeof(Type)
                        || IsIPersistableSlow(type) || IsGenericIEnumerableSlow(type));
            }

            public bool IsIPersistable { get; set; }

            delegate void WriteValue(object value);
            readonly List<Action<IPersistable>> SerializeActionList = new List<Action<IPersistable>>();

            public TypeHandler(Serializer serializer, Type type, short typeCode)
            {
                this.Serializer = serializer;
                this.Type = type;
                this.TypeCode = typeCode;
                this.IsIPersistable = IsIPersistableSlow(type);
                this.IsGenericIEnumerable = IsGenericIEnumerableSlow(type);
                this.IsSerializableType = IsSerializableTypeSlow(type);
            }

            /// <summary>
            /// Only IPersistable types get actions: marked fields first, then marked properties,
            /// each group sorted by name so the order does not depend on reflection. Example:
            /// fields Zeta and Alpha plus property Beta are written as Alpha, Zeta, Beta. Other
            /// types keep an empty list.
            /// </summary>
            public void CacheSerializationActions()
            {
                if (IsIPersistable)
                {
                    foreach (var field in Serializer.GetAllInstanceFields(Type).Where(f => f.IsDefined(typeof(PersistableField), true)).OrderBy(f => f.Name))
                    {
                        SerializeActionList.Add(GetSerializationAction(field.FieldType, new FieldInfoWrapper(field)));
                    }
                    foreach (var property in Serializer.GetAllInstanceProperties(Type).Where(f => f.IsDefined(typeof(PersistableProperty), true)).OrderBy(f => f.Name))
                    {
                        SerializeActionList.Add(GetSerializationAction(property.PropertyType, new PropertyInfoWrapper(property)));
                    }
                }
            }

            /// <summary>
            /// Example: for a type with code 3, the first header in the file writes 3 and the
            /// assembly-qualified name, and every later header writes just 3.
            /// </summary>
            public void WriteObjectTypeHeader()
            {
                Serializer.BinaryWriter.Write(TypeCode);
                if (!IsIdentifiedInFile)
                {
                    IsIdentifiedInFile = true;
                    Serializer.BinaryWriter.Write(Type.AssemblyQualifiedName);
                }
            }

            public void Serialize(IPersistable obj)
            {
                var count = SerializeActionList.Count;
                for (int f = 0; f < count; f++)
                {
                    SerializeActionList[f](obj);
                }
            }

            /// <summary>
            /// The writer is chosen from the member's declared type once, when the handler is
            /// built, not on every object.
            /// </summary>
            private Action<IPersistable> GetSerializationAction(Type type, IGetAttributeValue getter)
            {
                var subAction = GetSerializationAction(type);

                return (IPersistable obj) => subAction(getter.GetValue(obj));
            }

            /// <summary>
            /// Writes a value whose runtime type has just been recorded by a header; it is called
            /// from the catch-all branch of GetSerializationAction and uses the same formats, but
            /// writes at once instead of building a delegate.
            /// </summary>
            private void SerializeConcreteTypeThatIsNotNull(object val, Type type)
            {
                if (type == typeof(int))
                {
                    Serializer.BinaryWriter.Write((int)val);
                    return;
                }
                else if (type == typeof(long))
                {
                    Serializer.BinaryWriter.Write((long)val);
                    return;
                }
                else if (type == typeof(string))
                {
                    // Strings carry a presence flag: false for null, or true followed by the
                    // length-prefixed text.
                    if (val == null)
                    {
                        Serializer.BinaryWriter.Write(false);
                        return;
                    }

                    Serializer.BinaryWriter.Write(true);
                    Serializer.BinaryWriter.Write((string)val);
                    return;
                }
                else if (type == typeof(bool))
                {
                    Serializer.BinaryWriter.Write((bool)val);
                    return;
                }
                else if (type == typeof(float))
                {
                    Serializer.BinaryWriter.Write((float)val);
                    return;
                }
                else if (type == typeof(double))
                {
                    Serializer.BinaryWriter.Write((double)val);
                    return;
                }
                else if (type.IsEnum)
                {
                    // Unboxing to int succeeds only for enums whose underlying type is int.
                    Serializer.BinaryWriter.Write((int)val);
                    return;
                }
                else if (Nullable.GetUnderlyingType(type) != null)
                {
                    var underlyingType = Nullable.GetUnderlyingType(type);
                    // Unlike a string's flag, this one means null when true. Example: 5 as int?
                    // writes false, then the int 5.
                    if (val == null)
                    {
                        Serializer.BinaryWriter.Write(true);
                        return;
                    }

                    Serializer.BinaryWriter.Write(false);
                    SerializeConcreteTypeThatIsNotNull(val, underlyingType);

                    return;
                }
                else if (type.IsValueType && Serializer.GetTypeData(type).IsIPersistable)
                {
                    // An IPersistable struct is written inline through its own handler, with no
                    // type code or ID.
                    Serializer.GetTypeData(type).Serialize(val as IPersistable);
                    return;
                }
                else if (Serializer.GetTypeData(type).IsIPersistable)
                {
                    // The caller already wrote the header, so only the ID goes here; the object's
                    // block is queued if it has no ID yet.
                    Serializer.BinaryWriter.Write(Serializer.GetObjectID(val as IPersistable));
                    return;
                }
                else if (Serializer.GetTypeData(type).IsGenericIEnumerable)
                {
                    var subTypesArgument = (type.GetGenericArguments())[0];
                    var subAction = GetSerializationAction(subTypesArgument);
                    var ienum = (IEnumerable)val;
                    // The count comes first, then each item in the format for the element type.
                    Serializer.BinaryWriter.Write(ExtraCollections.Count(ienum));
                    foreach (var item in ienum)
                    {
                        subAction(item);
                    }
                    return;
                }

                throw new InvalidOperationException("Trying to serialize a direct or indirect member of {" + this.Type.Name + "} with a non-supported type {" + type.Name + "}");
            }

            /// <summary>
            /// The checks run top to bottom, so an enum or a Nullable never reaches the
            /// IPersistable tests below.
            /// </summary>
            private WriteValue GetSerializationAction(Type type)
            {
                if (type == typeof(int))
                {
                    return (object val) =>
                    {
                        Serializer.BinaryWriter.Write((int)val);
                    };
                }
                else if (type == typeof(long))
                {
                    return (object val) =>
                    {
                        Serializer.BinaryWriter.Write((long)val);
                    };
                }
                else if (type == typeof(string))
                {
                    return (object val) =>
                    {
                        if (val == null)
                        {
                            Serializer.BinaryWriter.Write(false);
                            return;
                        }

                        Serializer.BinaryWriter.Write(true);
                        Serializer.BinaryWriter.Write((string)val);
                    };
                }
                else if (type == typeof(bool))
                {
                    return (object val) =>
                    {
                        Serializer.BinaryWriter.Write((bool)val);
                    };
                }
                else if (type == typeof(float))
                {
                    return (object val) =>
                    {
                        Serializer.BinaryWriter.Write((float)val);
                    };
                }
                else if (type == typeof(double))
                {
                    return (object val) =>
                    {
                        Serializer.BinaryWriter.Write((double)val);
                    };
                }
                else if (type.IsEnum)
                {
                    return (object val) =>
                    {
                        Serializer.BinaryWriter.Write((int)val);
                    };
                }
                else if (Nullable.GetUnderlyingType(type) != null)
                {
                    // The underlying type's writer is built once and wrapped with the inverted
                    // null flag described in SerializeConcreteTypeThatIsNotNull.
                    var subAction = GetSerializationAction(Nullable.GetUnderlyingType(type));
                    return (object val) =>
                    {
                        if (val == null)
                        {
                            Serializer.BinaryWriter.Write(true);
                            return;
                        }

                        Serializer.BinaryWriter.Write(false);
                        subAction(val);
                    };
                }
                else if (type == typeof(Type))
                {
                    // A member declared as Type stores the referenced type's header, or
                    // NullTypeCode for null; writing it also creates a handler for that type.
                    return (object val) =>
                    {
                        if (val == null)
                        {
                            Serializer.BinaryWriter.Write(NullTypeCode);
                            return;
                        }

                        Serializer.GetTypeData(val as Type).WriteObjectTypeHeader();
                    };
                }
                else if (type.IsValueType && Serializer.GetTypeData(type).IsIPersistable)
                {
                    // A struct value cannot be null, so its fields go inline with no header or ID.
                    return (object val) =>
                    {
                        Serializer.GetTypeData(type).Serialize(val as IPersistable);
                    };
                }
                else if (Serializer.GetTypeData(type).IsIPersistable)
                {
                    // The header of the value's runtime type is written, so a derived class is
                    // recorded, and then its ID; the body comes later from the queue. Example: a
                    // null writes 0, while an object with ID 7 writes its type code and 7.
                    return (object val) =>
                    {
                        if (val == null)
                        {
                            Serializer.BinaryWriter.Write(NullTypeCode);
                            return;
                        }

                        Serializer.GetTypeData(val.GetType()).WriteObjectTypeHeader();
                        Serializer.BinaryWriter.Write(Serializer.GetObjectID(val as IPersistable));
                    };
                }
                else if (Serializer.GetTypeData(type).IsGenericIEnumerable)
                {
                    var subTypesArgument = (type.GetGenericArguments())[0];
                    var subAction = GetSerializationAction(subTypesArgument);
                    return (object val) =>
                    {
                        // A null sequence is written as a count of 0, the same bytes as an empty
                        // one.
                        if (val == null)
                        {
                            Serializer.BinaryWriter.Write(0);
                            return;
                        }

                        var ienum = (IEnumerable)val;
                        Serializer.BinaryWriter.Write(ExtraCollections.Count(ienum));
                        foreach (var item in ienum)
                        {
                            subAction(item);
                        }
                    };
                }
                else if (!type.IsValueType)
                {
                    // Catch-all for other reference types such as object, where the runtime type
                    // decides the format. A value of an unsupported runtime type is written as
                    // NullTypeCode, the same as null. Example: object holding "x" writes string's
                    // type code, its name the first time, true and "x".
                    return (object val) =>
                    {
                        if (val == null)
                        {
                            Serializer.BinaryWriter.Write(NullTypeCode);
                            return;
                        }

                        var objTypeData = Serializer.GetTypeData(val.GetType());
                        if (!objTypeData.IsSerializableType)
                        {
                            Serializer.BinaryWriter.Write(NullTypeCode);
                            return;
                        }

                        objTypeData.WriteObjectTypeHeader();
                        this.SerializeConcreteTypeThatIsNotNull(val, val.GetType());
                    };
                }

                // Reached by value types no branch covers, such as short or a plain struct; it is
                // thrown while the owning handler's actions are built, before that type's first
                // header is written.
                throw new InvalidOperationException("Trying to serialize a direct or indirect member of {" + this.Type.Name + "} with a non-supported type {" + type.Name + "}");
            }

            private interface IGetAttributeValue
            {
                object GetValue(object obj);
            }

            private class FieldInfoWrapper : IGetAttributeValue
            {
                private FieldInfo FieldInfo;

                public FieldInfoWrapper(FieldInfo fieldInfo)
                {
                    this.FieldInfo = fieldInfo;
                }

                public object GetValue(object obj)
                {
                    return this.FieldInfo.GetValue(obj);
                }
            }

            private class PropertyInfoWrapper : IGetAttributeValue
            {
                private Func<object, object> Get;

                public PropertyInfoWrapper(PropertyInfo propertyInfo)
                {
                    // Properties declared on value types are read with PropertyInfo.GetValue on
                    // the boxed instance, and all others through FastProperty's Get.
                    if (propertyInfo.DeclaringType.IsValueType)
                    {
                        Get = (o) => propertyInfo.GetValue(o, null);
                    }
                    else
                    {
                        var fastProperty = new FastProperty(propertyInfo);
                        Get = fastProperty.Get;
                    }
                }

                public object GetValue(object obj)
                {
                    return Get(obj);
                }
            }
        }

        /// <summary>
        /// Counts each write by primitive kind and sums string lengths in characters, passing every
        /// value on to an inner BinaryWriter; LogSaveMetrics reports the totals at debug level.
        /// </summary>
        private class BinaryWriterWrapper
        {
            private static readonly ILog Log = LogManager.GetLogger(typeof(BinaryWriterWrapper));

            private BinaryWriter Writer;

            private int NumShorts;
            private int NumInts;
            private int NumLongs;
            private int NumBools;
            private int NumFloats;
            private int NumStrings;
            private int SumStringLength;

            public BinaryWriterWrapper(Stream output)
            {
                this.Writer = new BinaryWriter(output);
            }

            public void LogSaveMetrics()
            {
                Log.Debug("NumShorts = " + NumShorts);
                Log.Debug("NumInts = " + NumInts);
                Log.Debug("NumLongs = " + NumLongs);
                Log.Debug("NumBools = " + NumBools);
                Log.Debug("NumFloats = " + NumFloats);
                Log.Debug("NumStrings = " + NumStrings + "(total length = " + SumStringLength + ")");
            }

            public void Write(short value)
            {
                NumShorts++;
                Writer.Write(value);
            }

            public void Write(int value)
            {
                NumInts++;
                Writer.Write(value);
            }

            public void Write(long value)
            {
                NumLongs++;
                Writer.Write(value);
            }

            public void Write(bool value)
            {
                NumBools++;
                Writer.Write(value);
            }

            public void Write(float value)
            {
                NumFloats++;
                Writer.Write(value);
            }

            public void Write(string value)
            {
                NumStrings++;
                // A null string adds nothing to SumStringLength but still counts in NumStrings.
                if (value != null)
                {
                    SumStringLength += value.Length;
                }
                Writer.Write(value);
            }
        }
    }
}
