/*
 * Checks the shipped curveName.XML against the rules its readers depend on. The first test checks
 * how class1 to class5 elements nest. The second builds each class5 breaker's key by joining the
 * name attributes from class1 down, in order and with no separator, then checks that the key is
 * unique, equals the element's own name child and finds that element again by XPath. It also
 * checks that the nearest non-empty curve attribute names a type in the Guider assembly. The third
 * test checks that each breaker's rated value is positive and that each setting's value is one of
 * its listed steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

/// <summary>
/// The shipped curveName.XML keeps the rules MainWindow and the curve classes read it by.
/// </summary>
public class CurveNameTests
{
    static XmlDocument Load()
    {
        var doc = new XmlDocument();
        doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "curveName.XML"));
        return doc;
    }

    static bool Named(XmlNode node, int level)
    {
        return node.Name == "class" + level && node.Attributes["name"] != null && node.Attributes["alias"] != null;
    }

    [Fact]
    public void TheListsReachEveryBreaker()
    {
        var doc = Load();
        // The declaration has to come first, because the root is then taken as the node right
        // after it.
        Assert.IsType<XmlDeclaration>(doc.FirstChild);
        // initCombo walks the root's children and each class's children and stops at the first
        // one without name and alias.
        var top = doc.FirstChild.NextSibling.ChildNodes.Cast<XmlNode>().ToList();
        // Children after the last class1, such as trailing comments, are not checked. Every child
        // up to that point must be a class1 with both name and alias.
        int last = top.FindLastIndex(n => n.Name == "class1");
        Assert.All(top.Take(last + 1), n => Assert.True(Named(n, 1), n.OuterXml.Substring(0, 60)));
        // At levels 1 to 4, every child of a classN must be a named class(N+1), so nothing else
        // may sit between the levels. The children of class5 are settings and are not checked
        // here.
        for (int level = 1; level < 5; level++)
            foreach (XmlNode node in doc.SelectNodes("//class" + level))
                Assert.All(node.ChildNodes.Cast<XmlNode>(), n => Assert.True(Named(n, level + 1), n.Name));
        Assert.NotEmpty(doc.SelectNodes("//class5"));
    }

    [Fact]
    public void EachBreakerIsFoundByItsKeyAndNamesACurveClass()
    {
        var doc = Load();
        var guider = typeof(Guider.IO).Assembly;
        var keys = new HashSet<string>();
        foreach (XmlNode class5 in doc.SelectNodes("//class5"))
        {
            var names = new List<string>();
            string curve = null;
            // The walk climbs from class5 to the document element and stops at the XmlDocument,
            // which is not an XmlElement. Names are inserted at the front, so the key reads from
            // class1 to class5. The first curve found is the nearest one, so class5's own curve
            // attribute overrides any on its ancestors.
            for (XmlNode n = class5; n is XmlElement; n = n.ParentNode)
            {
                if (n.Name.StartsWith("class"))
                    names.Insert(0, n.Attributes["name"].Value);
                if (curve == null && n.Attributes["curve"] != null && n.Attributes["curve"].Value != "")
                    curve = n.Attributes["curve"].Value;
            }
            string key = string.Concat(names);
            Assert.True(keys.Add(key), "repeated key " + key);
            // An apostrophe would end the single-quoted XPath literal used in the lookup below.
            Assert.DoesNotContain("'", key);
            Assert.Equal(key, class5["name"].InnerText);
            // Assert.Same fails when an earlier class5 has the same name text, because the lookup
            // returns the first match in document order.
            Assert.Same(class5, doc.DocumentElement.SelectSingleNode(string.Format("//class5[name='{0}']", key)));
            // Assembly.GetType needs the full namespace-qualified name and returns null when no
            // such type exists.
            Assert.True(curve != null && guider.GetType(curve) != null, key + ": " + curve);
        }
    }

    [Fact]
    public void EachSettingIsANumberAndOneOfItsSteps()
    {
        foreach (XmlNode class5 in Load().SelectNodes("//class5"))
        {
            string key = class5["name"].InnerText;
            // The rated value is parsed with the invariant culture, so the decimal point must be
            // '.', and the value must be above zero.
            Assert.True(double.Parse(class5["In"]["value"].InnerText, CultureInfo.InvariantCulture) > 0, key);
            foreach (XmlNode setting in class5.ChildNodes)
            {
                var value = setting["value"];
                var array = setting["array"];
                // Settings that have no value, no array or an empty array have nothing to compare
                // and are skipped.
                if (value == null || array == null || array.InnerText == "")
                    continue;
                // Steps are separated by '*', so "10*16*20" gives three steps. The match is on the
                // text, so a value of "16.0" would fail against a step of "16".
                string[] steps = array.InnerText.Split('*');
                Assert.All(steps, s => double.Parse(s, CultureInfo.InvariantCulture));
                Assert.True(steps.Contains(value.InnerText), key + " " + setting.Name + ": " + value.InnerText + " of " + array.InnerText);
            }
        }
    }
}
