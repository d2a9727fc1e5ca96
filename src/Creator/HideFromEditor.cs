/*
 * Class attribute that keeps a type out of editor lists: with no types given it hides the type
 * everywhere, otherwise only when listed under that base type.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator
{
    [AttributeUsage(AttributeTargets.Class)]
    class HideFromEditor : Attribute
    {
        public IList<Type> AsTypeList { get { return _AsTypeList.AsReadOnlyReuse(); } }
        XList<Type> _AsTypeList = new XList<Type>();

        public HideFromEditor(params Type[] asTypeList)
        {
            _AsTypeList = new XList<Type>(asTypeList);
        }
    }
}
