// Stand-in for the maker's ParamObj library (parameter objects, their lists and reporting),
// written from this code's calls: only the members the analysis engine uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace ParamObj
{
    /// <summary>An object whose public properties are its parameters.</summary>
    public class ParamObject
    {
        protected bool HasChanged { get; set; }

        protected void StartChange()
        {
        }

        protected void EndChange()
        {
        }

        /// <summary>The value of the public property of that name (case-insensitive), or null.</summary>
        public object GetByName(string name)
        {
            var property = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return property?.GetValue(this);
        }

        /// <summary>
        /// One element named by the type, a child element per simple public property and the
        /// saved SubComponents of a reportable object nested under it.
        /// </summary>
        public XmlElement SaveObject(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement(GetType().Name);
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                Type type = property.PropertyType;
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(object) || type == typeof(Guid))
                {
                    object value = property.GetValue(this);
                    XmlElement child = doc.CreateElement(property.Name);
                    child.InnerText = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
                    element.AppendChild(child);
                }
            }
            if (this is IReportable reportable && reportable.SubComponents != null)
            {
                XmlElement children = doc.CreateElement("SubComponents");
                foreach (object item in reportable.SubComponents)
                {
                    if (item is ParamObject p)
                    {
                        children.AppendChild(p.SaveObject(doc));
                    }
                }
                element.AppendChild(children);
            }
            return element;
        }
    }

    /// <summary>A list that owners can watch; here a plain list.</summary>
    public class ListWithEvents<T> : List<T>
    {
    }

    /// <summary>An item of a report: a group of items or a result.</summary>
    public interface IReportable
    {
        IEnumerable SubComponents { get; }
    }

    /// <summary>A data vector that carries parameter objects (its collect status).</summary>
    public interface IParamObjectList
    {
        object GetParamObjectByName(string name);

        void GetParamManager(ref IParamObjectManager manager);
    }

    public interface IParamObjectManager
    {
        object GetParamObjectByName(string name);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AccessOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PersistOnlyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ReportAttribute : Attribute
    {
    }
}
