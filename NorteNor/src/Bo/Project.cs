/*
 * Holds a project's Guid, number and name as parsed from an API response. Projects display, and
 * sort, by the text "Name [Number]".
 */
using System;
using System.Collections.Generic;
using System.Xml;
using NorteNor.TelretorApi;

namespace NorteNor.Bo
{
    public class Project : IComparable
    {
        public string Name;
        public string Number;
        public Guid Id;

        public Project()
            : this(Guid.Empty, string.Empty, string.Empty)
        {
        }

        public Project(Guid id, string number, string name)
        {
            Id = id;
            Number = number;
            Name = name;
        }

        public string GetDisplayName()
        {
            return string.Format("{0} [{1}]", Name, Number);
        }

        public override string ToString()
        {
            return GetDisplayName();
        }

        /// <summary>
        /// Orders by display text using string.CompareTo, which is culture-sensitive. Two projects
        /// with the same name and number compare equal even when their Ids differ. For example,
        /// "Alpha [2]" sorts before "Beta [1]". A null argument throws ArgumentNullException, and a
        /// non-Project throws InvalidCastException at the cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            var p = (Project) obj;
            return ToString().CompareTo(p.ToString());
        }

        /// <summary>
        /// A null Response, or no matching nodes, gives an empty list. Otherwise each CWProject
        /// under the ArrayOfCWProject root becomes one Project, in document order.
        /// </summary>
        public static List<Project> GetFromApiResult(ApiResult apiResult)
        {
            var result = new List<Project>();
            if (apiResult.Response != null)
            {
                XmlNodeList projects = apiResult.Response.SelectNodes("ArrayOfCWProject/CWProject");
                if (projects != null)
                {
                    foreach (XmlNode node in projects)
                    {
                        Guid projectId = XmlHelper.GetValue<Guid>(node.SelectSingleNode("Guid"));
                        string number = XmlHelper.GetValue<string>(node.SelectSingleNode("Number"));
                        string name = XmlHelper.GetValue<string>(node.SelectSingleNode("Name"));
                        var p = new Project(projectId, number, name);
                        result.Add(p);
                    }
                }
            }
            return result;
        }
    }
}
