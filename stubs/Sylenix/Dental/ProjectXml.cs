// Stand-in for the CAM kernel's project file contents below a blank (Sylenix.Dental): sinter frame, and per part its strategy, building elements and features, as XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Sylenix.Geo;
using Sylenix.Utils;

namespace Sylenix.Dental {
    /// <summary>Writes and reads what a blank and its parts hold beyond their placement.</summary>
    internal static class ProjectXml {
        internal static XElement Frame(SinterFrame frame) => frame == null ? null : Values("frame", frame);

        internal static SinterFrame LoadFrame(BlankModel bm, XElement e) => e == null ? null : Restore(new SinterFrame(bm), e);

        /// <summary>The strategy, elements, placement locks and features of a nested part (its part's occlusal direction as attribute).</summary>
        internal static IEnumerable<object> PartContent(NestedPart np) {
            foreach (object o in PartFeatures(np.Part)) yield return o;
            MillStrategy s = np.MillStrategy;
            if (s != null && (s.BaseProfile != null || s.Jobs.Count > 0))
                yield return new XElement("strategy", new XAttribute("profile", s.BaseProfile?.Name ?? string.Empty), s.Jobs.Select(j =>
                    new XElement("job", new XAttribute("name", j.Name ?? string.Empty), new XAttribute("template", j.Template?.Type ?? string.Empty),
                        j.Parameters.GetProperties().Select(p => Param(p, j.Parameters.GetValue(p, false, false))))));
            foreach (Connector c in np.GetConnectors()) yield return Values("connector", c);
            foreach (SinterPin p in np.GetSinterPins()) yield return Values("sinterpin", p);
            foreach (PartTag t in np.GetPartTags()) yield return Values("tag", t);
            yield return new XAttribute("rotlock", np.RotationUserLock);
            yield return new XAttribute("xylock", np.XYPositionUserLock);
            yield return new XAttribute("zlock", np.ZPositionUserLock);
        }

        /// <summary>The features of a part (prep lines, screw channels, pontics, feature curves; its occlusal direction and
        /// base transformation as attributes), kept with a project's nested part and in the part's own info file.</summary>
        internal static IEnumerable<object> PartFeatures(Part part) {
            yield return new XAttribute("occlusal", Format(part.OcclusalInsertionDirection));
            yield return new XAttribute("base", DomainModel.FormatMatrix(part.BaseTransformation));
            foreach (PrepLine l in part.GetPrepLines()) yield return Values("prepline", l, Points(l.Curve));
            foreach (ScrewChannel c in part.GetAllScrewChannels())
                yield return Values("screwchannel", c, new XAttribute("center", Format(c.Center)),
                    c.GetAllCorners().Select(k => Values("corner", k)), c.GetAllPlaneBoundaries().Select(b => Values("boundary", b)));
            foreach (PonticPos p in part.GetPonticPositions()) yield return Values("pontic", p);
            foreach (FeatureCurve f in part.GetFeatureCurves())
                yield return new XElement("featurecurve", new XAttribute("type", f.Type), new XAttribute("direction", Format(f.Direction)), Points(f.Curve));
        }

        /// <summary>Gives the nested part (and its part) what PartContent wrote: features, strategy, elements and placement locks.</summary>
        internal static void LoadPartContent(NestedPart np, XElement e) {
            LoadPartFeatures(np.Part, e);
            XElement s = e.Element("strategy");
            if (s != null) {
                MillStrategyProfile profile = MillStrategyProfileSet.All.FirstOrDefault(p => p.Name == (string)s.Attribute("profile"));
                var strategy = new MillStrategy();
                strategy.Assign(profile);
                strategy.Jobs.Clear();
                foreach (XElement j in s.Elements("job")) {
                    string name = (string)j.Attribute("name");
                    var job = new MillStrategyJob { Name = name, Template = profile?.Jobs.FirstOrDefault(x => x.Name == name)?.Template
                        ?? new MillTemplate { Type = (string)j.Attribute("template"), Name = new LocString(name) } };
                    foreach (XElement p in j.Elements("param"))
                        job.Parameters.SetValue((string)p.Attribute("name"), Parse(p.Value, Type.GetType("System." + (string)p.Attribute("type")) ?? typeof(string)));
                    strategy.Jobs.Add(job);
                }
                np.MillStrategy = strategy;
            }
            foreach (XElement c in e.Elements("connector")) np.AddConnector(Restore(new Connector(np, null, null), c));
            foreach (XElement p in e.Elements("sinterpin")) np.AddSinterPin(Restore(new SinterPin(np, null, null), p));
            foreach (XElement t in e.Elements("tag")) np.AddPartTag(Restore(new PartTag(np, null, null), t));
            np.RotationUserLock = (bool?)e.Attribute("rotlock") ?? false;
            np.XYPositionUserLock = (bool?)e.Attribute("xylock") ?? false;
            np.ZPositionUserLock = (bool?)e.Attribute("zlock") ?? false;
        }

        /// <summary>Gives the part the features PartFeatures wrote, in place of those it has.</summary>
        internal static void LoadPartFeatures(Part part, XElement e) {
            if (e.Attribute("occlusal") != null) part.OcclusalInsertionDirection = (Vector3d)Parse((string)e.Attribute("occlusal"), typeof(Vector3d));
            if (e.Attribute("base") != null) part.BaseTransformation = DomainModel.ParseMatrix((string)e.Attribute("base"));
            foreach (DomainObject f in part.GetPrepLines().Concat<DomainObject>(part.GetAllScrewChannels()).Concat(part.GetPonticPositions()).Concat(part.GetFeatureCurves()))
                f.SetDeleted();
            foreach (XElement l in e.Elements("prepline")) part.AddPrepLine(Restore(new PrepLine(LoadPoints(l), PrepLineType.None), l));
            foreach (XElement c in e.Elements("screwchannel")) {
                ScrewChannel sc = part.AddScrewChannel(Restore(new ScrewChannel(ScrewChannelType.Undefined, (Point3d)Parse((string)c.Attribute("center"), typeof(Point3d)), null, 0), c));
                foreach (XElement k in c.Elements("corner")) Restore(sc.AddCorner(new Point3d()), k);
                foreach (XElement b in c.Elements("boundary")) sc.AddPlaneBoundary(Restore(new MillBoundary(), b));
            }
            foreach (XElement p in e.Elements("pontic")) part.AddPonticPos(Restore(new PonticPos(), p));
            foreach (XElement f in e.Elements("featurecurve"))
                part.AddFeatureCurve(new FeatureCurve(LoadPoints(f), (Vector3d)Parse((string)f.Attribute("direction"), typeof(Vector3d)),
                    (FeatureCurveType)Enum.Parse(typeof(FeatureCurveType), (string)f.Attribute("type"))));
        }

        private static XElement Param(string name, object value) =>
            value == null ? null : new XElement("param", new XAttribute("name", name), new XAttribute("type", value.GetType().Name), Format(value));

        /// <summary>An element with the object's public settable values (numbers, flags, texts, enums, points, vectors) as attributes.</summary>
        private static XElement Values(string name, object o, params object[] content) {
            var e = new XElement(name, content);
            foreach (System.Reflection.PropertyInfo p in Settable(o)) {
                object v = p.GetValue(o);
                if (v != null) e.SetAttributeValue(p.Name, Format(v));
            }
            return e;
        }

        /// <summary>Sets the object's values that Values wrote.</summary>
        private static T Restore<T>(T o, XElement e) {
            foreach (System.Reflection.PropertyInfo p in Settable(o)) {
                string text = (string)e.Attribute(p.Name);
                if (text != null) p.SetValue(o, Parse(text, p.PropertyType));
            }
            return o;
        }

        private static IEnumerable<System.Reflection.PropertyInfo> Settable(object o) => o.GetType().GetProperties().Where(p => p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
            && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string) || p.PropertyType == typeof(Point3d) || p.PropertyType == typeof(Vector3d)));

        private static XElement Points(Polyline3d curve) => new XElement("points", string.Join(";", curve.Points.Select(Format)));

        private static Polyline3d LoadPoints(XElement e) => new Polyline3d(((string)e.Element("points") ?? string.Empty)
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(t => (Point3d)Parse(t, typeof(Point3d))));

        private static string Format(object v) {
            if (v is Point3d p) return Xyz(p.X, p.Y, p.Z);
            if (v is Vector3d d) return Xyz(d.X, d.Y, d.Z);
            if (v is double x) return x.ToString("R", CultureInfo.InvariantCulture);
            return v is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : v.ToString();
        }

        private static string Xyz(double x, double y, double z) => string.Join(" ", new[] { x, y, z }.Select(c => c.ToString("R", CultureInfo.InvariantCulture)));

        private static object Parse(string text, Type type) {
            if (type == typeof(Point3d) || type == typeof(Vector3d)) {
                double[] c = text.Split(' ').Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
                return type == typeof(Point3d) ? (object)new Point3d(c[0], c[1], c[2]) : new Vector3d(c[0], c[1], c[2]);
            }
            return type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
