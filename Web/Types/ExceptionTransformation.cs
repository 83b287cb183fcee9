/*
 * Turns the exception element of a build-output document into page controls: a resource heading
 * and the element's text formatted for display. A separator line comes first unless this is the
 * first section.
 */
namespace Types
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Xml.Linq;

    public class ExceptionTransformation : TransformationBase
    {
        public ExceptionTransformation()
        {
        }

        /// <summary>
        /// Returns an empty list when the exception element is empty, and also when anything
        /// throws, such as a missing root or exception element.
        /// </summary>
        public override List<Control> Transform(XDocument buildOutput, bool isFirst)
        {
            try
            {
                XElement exc = buildOutput.Root.Element("exception");
                if (exc.IsEmpty)
                {
                    return new List<Control>();
                }
                return TransformException(exc, !isFirst);
            }
            catch
            {
                return new List<Control>();
            }
        }

        private List<Control> TransformException(XElement exception, bool addSeparator)
        {
            List<Control> list = new List<Control>();
            if (addSeparator)
            {
                list.Add(new LiteralControl("<div style=\"width: 500px;\" class=\"separationLine\"></div>"));
            }
            list.Add(new LiteralControl($"<h2>{Resources.Resource.exception}</h2>"));
            list.Add(new LiteralControl(String.DisplayMultilineString(exception.Value)));
            return list;
        }
    }
}
