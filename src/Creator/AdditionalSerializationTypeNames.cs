/*
 * Class attribute listing extra names under which a type is recognized when loading; NodeTypeList
 * adds them after the type's explicit names, short name and full name.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator
{
    [AttributeUsage(AttributeTargets.Class)]
    class AdditionalSerializationTypeNames : Attribute
    {
        public IList<string> SerializationTypeNameList { get { return _SerializationTypeNameList.AsReadOnlyReuse(); } }
        XList<string> _SerializationTypeNameList = new XList<string>();

        public AdditionalSerializationTypeNames(params string[] names)
        {
            _SerializationTypeNameList = new XList<string>(names);
        }
    }
}
