/*
 * Reads a gzip-compressed file of persisted object graphs back into objects. The stream opens with
 * a version string, then holds one or more root object blocks. The public static Retrieve builds
 * one Deserializer and calls the instance Retrieve once per root. Each type gets a TypeHandler
 * that turns its marked fields and properties into a list of read-and-set delegates. Objects
 * referenced by id are created empty, queued, and filled only after the current block, so shared
 * and cyclic references resolve to one instance. OnRetrieved runs only once a root's whole graph
 * is filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Telmetra.StarDynasties.Engine.Reflection;
using log4net;

namespace Telmetra.StarDynasties.Engine.Persistence
{
    internal class Deserializer
    {
        /// <summary>
        /// Shared by all instances of this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (Deserializer));

        private readonly BinaryReader BinaryReader;
        /// <summary>
        /// One handler per type, kept across roots, so each type's member actions are built only
        /// once per file.
        /// </summary>
        private readonly Dictionary<Type, TypeHandler> CachedTypeDataDictionary = new Dictionary<Type, TypeHandler>();
        /// <summary>
        /// Maps object ids to instances; ids are handed out densely in the order objects are first
        /// met, so the next new id always equals Count.
        /// </summary>
        private readonly Dictionary<int, IPersistable> ObjectDictionary = new Dictionary<int, IPersistable>();
        /// <summary>
        /// Objects already created from an id reference whose own data block has not yet been read.
        /// </summary>
        private readonly Queue<IPersistable> ObjectsToRetrieve = new Queue<IPersistable>();
        /// <summary>
        /// Handlers collected while a root is read; they are invoked and cleared at the end of that
        /// root.
        /// </summary>
        private readonly List<IRetrievedHandler> OnRetrievedObjectList = new List<IRetrievedHandler>();
        /// <summary>
        /// Maps the short type ids in the stream to resolved types; an id's name is written only on
        /// its first use.
        /// </summary>
        private readonly Dictionary<short, Type> TypeDictionary = new Dictionary<short, Type>();
        /// <summary>
        /// Read from the head of the stream; members whose AddedInVersion is newer than this are
        /// not read, because the file holds no bytes for them.
        /// </summary>
        private Version FileVersion;

        /// <summary>
        /// Returns only the root objects, dropping the list of every object read.
        /// </summary>
        public static List<object> Retrieve(string filename, int numObjToRetrieve = int.MaxValue)
        {
            List<object> allDeserializedObjectList;
            return Retrieve(filename, out allDeserializedObjectList, numObjToRetrieve);
        }

        /// <summary>
        /// numObjToRetrieve limits the number of roots read, not the total number of objects; for
        /// example, 1 reads just the first root and its graph.
        /// </summary>
        public static List<object> Retrieve(string filename, out List<object> allDeserializedObjectList,
            int numObjToRetrieve = int.MaxValue)
        {
            int currentNumObjRetrieved = 0;

            List<object> returnValue = new List<object>();
            allDeserializedObjectList = new List<object>();

            using (GZipStreamExtReader stream = new GZipStreamExtReader(new FileStream(filename, FileMode.Open)))
            {
                // One instance serves every root in the file, so type ids and object ids carry over
                // from root to root.
                Deserializer serializer = new Deserializer(stream);

                // IsEndOfStreamReached peeks one byte, so a file with no root after the version
                // string returns an empty list.
                while (!stream.IsEndOfStreamReached && currentNumObjRetrieved < numObjToRetrieve)
                {
                    List<object> deserializedObjList;

                    // Only the roots go into returnValue; allDeserializedObjectList also gets
                    // every object each root pulled in.
                    returnValue.Add(serializer.Retrieve(out deserializedObjList));
                    allDeserializedObjectList.AddRange(deserializedObjList);

                    currentNumObjRetrieved++;
                }
            }

            return returnValue;
        }

        private Deserializer(Stream inputStream)
        {
            BinaryReader = new BinaryReader(inputStream);

            // The version string must come first in the stream, before any object block, since
            // every TypeHandler compares member versions against it.
            FileVersion = Version.Get(BinaryReader.ReadString());
        }

        /// <summary>
        /// Reads one root block, then drains the queue of referenced objects until every object
        /// reachable from this root has its data.
        /// </summary>
        public object Retrieve(out List<object> allDeserializedObjectList)
        {
            allDeserializedObjectList = new List<object>();

            // Can return null when the root's type id is 0.
            object returnObj = ReadObjectBlock();

            allDeserializedObjectList.Add(returnObj);

            // Reading a queued object's block may enqueue more objects, so the loop runs until no
            // reference is left unfilled; blocks must appear in the same order the ids were first
            // referenced.
            while (ObjectsToRetrieve.Count > 0)
            {
                IPersistable obj = ObjectsToRetrieve.Dequeue();

                // The instance already exists from GetObject; this only reads and sets its
                // members.
                ReadObjectBlock(obj);

                IRetrievedHandler retrievedHandler = obj as IRetrievedHandler;
                if (retrievedHandler != null)
                    OnRetrievedObjectList.Add(retrievedHandler);

                if (allDeserializedObjectList.Count > 1 || obj != allDeserializedObjectList[0])
                    allDeserializedObjectList.Add(obj);
            }

            // make sure to invoke OnRetrieved after every object is deserialized
            foreach (IRetrievedHandler onRetrived in OnRetrievedObjectList)
                onRetrived.OnRetrieved();
            // Cleared so that a later root does not retrieve this root's objects again.
            OnRetrievedObjectList.Clear();
            
            return returnObj;
        }

        /// <summary>
        /// Reads a block for a new object, creating it and giving it the next free id before its
        /// members are read, so references back to it resolve to this instance.
        /// </summary>
        private object ReadObjectBlock()
        {
            Type type = ReadTypeHeader();
            if (type == null)
                return null;

            IPersistable retrivedObject = Create(type);
            // With three objects already known, this root gets id 3.
            ObjectDictionary[ObjectDictionary.Count] = retrivedObject;

            TypeHandler typeHandler = GetTypeHandler(type);
            typeHandler.Deserialize(retrivedObject);

            return retrivedObject;
        }

        /// <summary>
        /// Block for an object that already exists; the type header is still read to keep the
        /// stream aligned and to pick the handler.
        /// </summary>
        private void ReadObjectBlock(IPersistable obj)
        {
            Type type = ReadTypeHeader();

            TypeHandler typeHandler = GetTypeHandler(type);
            typeHandler.Deserialize(obj);
        }

        /// <summary>
        /// Type id 0 stands for null. For example, reading id 7 the first time also reads a type
        /// name that Type.GetType resolves; later, id 7 alone maps to that type.
        /// </summary>
        private Type ReadTypeHeader()
        {
            short typeId = BinaryReader.ReadInt16();

            if (typeId == 0)
                return null;

            Type type;
            if (!TypeDictionary.TryGetValue(typeId, out type))
            {
                string s = BinaryReader.ReadString();

                type = Type.GetType(s);
                // Throws when the named type cannot be loaded, for example when it has been
                // renamed or moved.
                if (type == null)
                    throw new InvalidOperationException("Could not deserialize type '" + s + "'");

                TypeDictionary.Add(typeId, type);
            }

            return type;
        }

        private TypeHandler GetTypeHandler(Type type)
        {
            TypeHandler typeHandler;
            if (!CachedTypeDataDictionary.TryGetValue(type, out typeHandler))
            {
                // The handler is cached before its actions are built, so a type whose members
                // refer back to itself finds this handler instead of recursing without end.
                typeHandler = new TypeHandler(type, this);
                CachedTypeDataDictionary[type] = typeHandler;
                typeHandler.CacheDeserializationActions();
            }

            return typeHandler;
        }

        /// <summary>
        /// Returns the object for an id, creating an empty one for an unseen id. For example, with
        /// ids 0 to 2 known, id 3 creates and queues a new object, while id 5 throws because ids
        /// must arrive in order.
        /// </summary>
        private object GetObject(int objectID, Type type)
        {
            IPersistable obj;
            if (!ObjectDictionary.TryGetValue(objectID, out obj))
            {
                if (objectID != ObjectDictionary.Count)
                    throw new InvalidOperationException();

                obj = Create(type);
                ObjectsToRetrieve.Enqueue(obj);

                ObjectDictionary[objectID] = obj;
            }

            return obj;
        }

        /// <summary>
        /// Uses a parameterless constructor when the type has one; otherwise the object is made
        /// with no constructor run, so its fields hold default values until deserialization sets
        /// them.
        /// </summary>
        private static IPersistable Create(Type type)
        {
            IPersistable returnValue;

            if (!typeof (IPersistable).IsAssignableFrom(type))
                throw new InvalidOperationException("Type '" + type.FullName + "' is not persistable");

            if (type.GetConstructor(Type.EmptyTypes) != null)
                returnValue = (IPersistable) Activator.CreateInstance(type);
            else
                returnValue = (IPersistable) FormatterServices.GetUninitializedObject(type);

            return returnValue;
        }

        /// <summary>
        /// Holds the ordered read actions for one type, built against the owning Deserializer's
        /// reader.
        /// </summary>
        private class TypeHandler
        {
            public readonly Type Type;

            private readonly Deserializer Deserializer;

            private readonly List<Action<object>> DeserializeActionList = new List<Action<object>>();

            private bool IsIPersistable;
            private bool IsGenericIEnumerable;

            public TypeHandler(Type type, Deserializer deserializer)
            {
                Type = type;
                Deserializer = deserializer;

                // Only types that are, or implement, IPersistable get member actions; other types
                // only answer the type checks below.
                IsIPersistable = type == typeof (IPersistable) || type.GetInterfaces().Contains(typeof (IPersistable));
                // True only for IEnumerable<T> itself, not for types that implement it, so a
                // member declared as List<T> falls through to the other cases.
                IsGenericIEnumerable = type.IsGenericType &&
                                       type.GetGenericTypeDefinition() == typeof (IEnumerable<>);
            }

            /// <summary>
            /// The order of actions must match the order the writer used: fields first, then
            /// properties, each sorted by name.
            /// </summary>
            public void CacheDeserializationActions()
            {
                if (IsIPersistable)
                {
                    // add deserialization for all the field and property members
                    foreach (FieldInfo fieldInfo in
                        Serializer.GetAllInstanceFields(Type).Where(
                            f => f.IsDefined(typeof (PersistableField), true)).OrderBy(f => f.Name))
                    {
                        // if the data was saved from a previous version of the user data, 
                        // skip including this data in the dictionary
                        if (((PersistableField) fieldInfo.GetCustomAttributes(typeof (PersistableField), true)[0])
                                .AddedInVersion.CompareTo(Deserializer.FileVersion) <= 0)
                        {
                            DeserializeActionList.Add(GetDeserializationAction(fieldInfo.FieldType,
                                new FieldInfoWrapper(fieldInfo)));
                        }
                    }

                    foreach (
                        PropertyInfo propertyInfo in
                            Serializer.GetAllInstanceProperties(Type).Where(
                                f => f.IsDefined(typeof (PersistableProperty), true)).OrderBy(f => f.Name))
                    {
                        if (
                            ((PersistableProperty)
                                propertyInfo.GetCustomAttributes(typeof (PersistableProperty), true)[0]).AddedInVersion
                                .CompareTo(Deserializer.FileVersion) <= 0)
                        {
                            DeserializeActionList.Add(GetDeserializationAction(propertyInfo.PropertyType,
                                new PropertyInfoWrapper(propertyInfo)));
                        }
                    }
                }
            }

            /// <summary>
            /// Each action reads its bytes from the shared reader in turn, so the actions must run
            /// in the order they were built.
            /// </summary>
            public void Deserialize(object obj)
            {
                for (int i = 0; i < DeserializeActionList.Count; i++)
                    DeserializeActionList[i](obj);
            }

            /// <summary>
            /// The reader for the member's type is chosen once here; each call then reads one value
            /// and sets it on the target.
            /// </summary>
            private Action<object> GetDeserializationAction(Type type, ISetAttributeValue setter)
            {
                ReadValue subAction = GetDeserializationAction(type);

                return delegate(object obj) { setter.SetValue(obj, subAction()); };
            }

            /// <summary>
            /// Reads a value whose runtime type came from a type header, for members declared with
            /// a broader reference type.
            /// </summary>
            private object DeserializeConcreteTypeThatIsNotNull(Type type)
            {
                if (type == typeof (int))
                    return Deserializer.BinaryReader.ReadInt32();
                else if (type == typeof (long))
                    return Deserializer.BinaryReader.ReadInt64();
                else if (type == typeof (string))
                {
                    // Strings carry a flag byte first; false means null, true is followed by the
                    // string.
                    if (!Deserializer.BinaryReader.ReadBoolean())
                        return null;
                    else
                        return Deserializer.BinaryReader.ReadString();
                }
                else if (type == typeof (bool))
                    return Deserializer.BinaryReader.ReadBoolean();
                else if (type == typeof (float))
                    return Deserializer.BinaryReader.ReadSingle();
                else if (type == typeof (double))
                    return Deserializer.BinaryReader.ReadDouble();
                else if (type.IsEnum)
                    return Enum.ToObject(type, Deserializer.BinaryReader.ReadInt32());
                else
                {
                    Type nullableUnerlyingType = Nullable.GetUnderlyingType(type);
                    if (nullableUnerlyingType != null)
                    {
                        // Nullables use the opposite flag from strings: false is followed by the
                        // value, true means null.
                        if (!Deserializer.BinaryReader.ReadBoolean())
                            return DeserializeConcreteTypeThatIsNotNull(nullableUnerlyingType);
                        else
                            return null;
                    }
                    else if (type == typeof (Type))
                        return Deserializer.ReadTypeHeader();
                    else
                    {
                        TypeHandler tempTypeHandler = Deserializer.GetTypeHandler(type);

                        // only assume the object hasn't been retrieved if the type is a value 
                        // (since it is impossible for refrence types to have their values retrieved 
                        // after they are asked for here and not retrieved when this object was 
                        // serialized)
                        if (type.IsValueType && tempTypeHandler.IsIPersistable)
                        {
                            IPersistable obj = Deserializer.Create(type);
                            tempTypeHandler.Deserialize(obj);

                            return obj;
                        }
                        else if (tempTypeHandler.IsIPersistable)
                        {
                            // Persistable reference types here are stored as an id only, since the
                            // type header was already read.
                            int objectID = Deserializer.BinaryReader.ReadInt32();

                            return Deserializer.GetObject(objectID, type);
                        }
                        else if (tempTypeHandler.IsGenericIEnumerable)
                        {
                            Type itemType = type.GetGenericArguments()[0];
                            // Builds the item reader once, then ReadEnumerable reads a count
                            // followed by that many items.
                            ReadValue deserializationAction = GetDeserializationAction(itemType);

                            MethodInfo method =
                                typeof (TypeHandler).GetMethod("ReadEnumerable",
                                    BindingFlags.Instance | BindingFlags.NonPublic);
                            var genericMethod = method.MakeGenericMethod(new Type[] {type.GetGenericArguments()[0]});
                            return genericMethod.Invoke(this, new object[] {deserializationAction});
                        }
                        else
                        {
                            throw new InvalidOperationException(
                                "Trying to deserialize a direct or indirect member of {" + Type.Name +
                                "} with a non-supported type {" + type.Name + "}");
                        }
                    }
                }
            }

            /// <summary>
            /// Picks a reader once for a declared type, so reading a member later needs no further
            /// type checks.
            /// </summary>
            private ReadValue GetDeserializationAction(Type type)
            {
                if (type == typeof (int))
                    return delegate { return Deserializer.BinaryReader.ReadInt32(); };
                else if (type == typeof (long))
                    return delegate { return Deserializer.BinaryReader.ReadInt64(); };
                else if (type == typeof (string))
                    return delegate
                           {
                               if (!Deserializer.BinaryReader.ReadBoolean())
                                   return null;
                               else
                                   return Deserializer.BinaryReader.ReadString();
                           };
                else if (type == typeof (bool))
                    return delegate { return Deserializer.BinaryReader.ReadBoolean(); };
                else if (type == typeof (float))
                    return delegate { return Deserializer.BinaryReader.ReadSingle(); };
                else if (type == typeof (double))
                    return delegate { return Deserializer.BinaryReader.ReadDouble(); };
                else if (type.IsEnum)
                    return delegate { return Enum.ToObject(type, Deserializer.BinaryReader.ReadInt32()); };
                else if (Nullable.GetUnderlyingType(type) != null)
                {
                    Type nullableUnerlyingType = Nullable.GetUnderlyingType(type);
                    ReadValue subAction = GetDeserializationAction(nullableUnerlyingType);

                    return delegate
                           {
                               if (!Deserializer.BinaryReader.ReadBoolean())
                                   return subAction();
                               else
                                   return null;
                           };
                }
                else if (type == typeof (Type))
                    return delegate { return Deserializer.ReadTypeHeader(); };
                else if (type.IsValueType && Deserializer.GetTypeHandler(type).IsIPersistable)
                {
                    // this is the special case where the target of T is just serialized 
                    // as a regular value type and the ref modifier is not used, therefore 
                    // make sure the object is deserialized immediately and not added to the 
                    // objects to finish retrieving at the end
                    return delegate
                           {
                               IPersistable obj = Deserializer.Create(type);
                               Deserializer.GetTypeHandler(type).Deserialize(obj);

                               return obj;
                           };
                }
                else if (Deserializer.GetTypeHandler(type).IsIPersistable)
                {
                    // A persistable reference carries its own type header, so an instance of a
                    // derived type is created as that type; header id 0 gives null.
                    return delegate
                           {
                               Type actualType = Deserializer.ReadTypeHeader();

                               if (actualType == null)
                                   return null;

                               int objectID = Deserializer.BinaryReader.ReadInt32();

                               return Deserializer.GetObject(objectID, actualType);
                           };
                }
                else if (Deserializer.GetTypeHandler(type).IsGenericIEnumerable)
                {
                    // The item reader is resolved once; the same argument array is reused on every
                    // call.
                    Type itemType = type.GetGenericArguments()[0];
                    ReadValue deserializationAction = GetDeserializationAction(itemType);

                    MethodInfo method =
                        typeof (TypeHandler).GetMethod("ReadEnumerable",
                            BindingFlags.Instance | BindingFlags.NonPublic);
                    MethodInfo genericMethod = method.MakeGenericMethod(new[] {type.GetGenericArguments()[0]});
                    object[] genericArguments = new object[] {deserializationAction};

                    // ReadEnumerable is looked up by its name string, so renaming that method
                    // breaks this lookup.
                    return delegate { return genericMethod.Invoke(this, genericArguments); };
                }
                else
                {
                    // Other reference types, such as a member typed as object, carry a type header
                    // and are then read by their runtime type.
                    if(!type.IsValueType)
                        return delegate
                               {
                                   Type actualType = Deserializer.ReadTypeHeader();

                                   if (actualType == null)
                                       return null;

                                   return DeserializeConcreteTypeThatIsNotNull(actualType);
                               };
                    else
                        throw new InvalidOperationException("Trying to deserialize a direct or indirect member of {" + Type.Name +
                                                    "} with a non-supported type {" + type.Name + "}");
                }
            }

            [Obfuscation(Exclude = true)]
            private IEnumerable<T> ReadEnumerable<T>(ReadValue readItemValue)
            {
                int count = Deserializer.BinaryReader.ReadInt32();
                if (count < 0)
                    throw new InvalidOperationException("Invalid item count " + count);

                List<T> list = new List<T>();

                for (int i = 0; i < count; i++)
                    list.Add((T) readItemValue());

                return list;
            }

            private delegate object ReadValue();

            /// <summary>
            /// Lets field and property members share one action shape.
            /// </summary>
            private interface ISetAttributeValue
            {
                void SetValue(object obj, object value);
            }

            private class FieldInfoWrapper : ISetAttributeValue
            {
                private FieldInfo FieldInfo;

                public FieldInfoWrapper(FieldInfo fieldInfo)
                {
                    FieldInfo = fieldInfo;
                }

                public void SetValue(object obj, object value)
                {
                    FieldInfo.SetValue(obj, value);
                }
            }

            private class PropertyInfoWrapper : ISetAttributeValue
            {
                private Action<object, object> Set;

                public PropertyInfoWrapper(PropertyInfo propertyInfo)
                {
                    // For a value type, the setter writes into the boxed instance passed in, which
                    // is the box that Deserialize was given.
                    if (propertyInfo.DeclaringType.IsValueType)
                        Set = (o, v) => propertyInfo.SetValue(o, v, null);
                    else
                        Set = new FastProperty(propertyInfo).Set;
                }

                public void SetValue(object obj, object value)
                {
                    Set(obj, value);
                }
            }
        }
    }

    /// <summary>
    /// Lets the reader ask whether any data remains by peeking one byte ahead and handing that byte
    /// back on the next Read.
    /// </summary>
    class GZipStreamExtReader : GZipStream
    {
        private const int InternalBufferSize = 8192;

        private byte NextByte;
        private bool IsNextByteValid;

        /// <summary>
        /// Peeking reads a byte and holds it, so repeated checks read at most one byte ahead.
        /// </summary>
        public bool IsEndOfStreamReached
        {
            get
            {
                if (!IsNextByteValid)
                {
                    int intValue = ReadByte();
                    if (intValue == -1)
                        return true;

                    NextByte = (byte)intValue;
                    IsNextByteValid = true;
                }

                return false;
            }
        }

        public GZipStreamExtReader(Stream stream)
            : base(stream, CompressionMode.Decompress)
        {
        }

        public GZipStreamExtReader(Stream stream, bool leaveOpen)
            : base(stream, CompressionMode.Decompress, leaveOpen)
        {
        }

        /// <summary>
        /// When a byte is held, it fills array[offset] first. For example, Read(buf, 0, 4) puts the
        /// held byte in buf[0], asks the base for 3 bytes, and returns their count plus 1.
        /// </summary>
        public override int Read(byte[] array, int offset, int count)
        {
            int extraByte = 0;
            // With count 0 or an invalid offset, the held byte stays held for a later call.
            if (IsNextByteValid && array != null && offset >= 0 && count > 0 && offset < array.Length)
            {
                array[offset] = NextByte;
                offset += 1;
                count -= 1;
                extraByte = 1;
                IsNextByteValid = false;
            }

            return base.Read(array, offset, count) + extraByte;
        }
    }
}
