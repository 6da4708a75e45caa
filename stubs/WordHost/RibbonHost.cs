// Stand-in for Office's ribbon: reads the add-in's customUI XML and calls the callbacks that it
// names by reflection, as Office does. Invalidate and InvalidateControl query the get* callbacks
// again; a hidden or disabled control can't be clicked; a callback that throws is reported on
// its control, and the host goes on.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace WordHost
{
    public class RibbonHost : IRibbonUI
    {
        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id)
            {
                Id = id;
            }

            public string Id { get; }
        }

        private readonly IRibbonExtensibility ribbon;
        private readonly Action<string> print;
        private readonly string loadImage;
        private readonly List<XElement> controls;
        private readonly Dictionary<string, string> states = new Dictionary<string, string>();
        private readonly Dictionary<string, bool> clickable = new Dictionary<string, bool>();

        public RibbonHost(IRibbonExtensibility ribbon, Action<string> print)
        {
            this.ribbon = ribbon;
            this.print = print;
            var customUI = XDocument.Parse(ribbon.GetCustomUI("Microsoft.Word.Document")).Root;
            loadImage = (string)customUI.Attribute("loadImage");
            controls = customUI.Descendants().Where(e => e.Attribute("id") != null && e.Name.LocalName != "tab" && e.Name.LocalName != "group").ToList();
            Call((string)customUI.Attribute("onLoad"), this);
            Invalidate();
        }

        public void Invalidate()
        {
            controls.ForEach(Query);
        }

        public void InvalidateControl(string ControlID)
        {
            Query(controls.First(c => (string)c.Attribute("id") == ControlID));
        }

        public void Print()
        {
            foreach (var control in controls)
            {
                print(states[(string)control.Attribute("id")]);
            }
        }

        /// <summary>Clicks a control, or a button of a dynamic menu's content, as a user does.</summary>
        public void Click(string id)
        {
            var control = controls.FirstOrDefault(c => (string)c.Attribute("id") == id);
            bool canClick = control != null && CanClick(control);
            if (control == null)
            {
                foreach (var menu in controls.Where(c => c.Attribute("getContent") != null && CanClick(c)))
                {
                    var content = XElement.Parse((string)Call((string)menu.Attribute("getContent"), new RibbonControl((string)menu.Attribute("id"))));
                    control = content.Descendants().FirstOrDefault(c => (string)c.Attribute("id") == id) ?? control;
                }
                canClick = control != null;
            }
            if (!canClick)
            {
                print(id + ": can't be clicked (hidden, disabled or absent)");
                return;
            }
            print("clicked " + id);
            Call((string)control.Attribute("onAction"), new RibbonControl(id));
        }

        /// <summary>The control and every control holding it are visible and enabled.</summary>
        private bool CanClick(XElement control)
        {
            return control.AncestorsAndSelf().All(c => !clickable.TryGetValue((string)c.Attribute("id") ?? "", out bool can) || can);
        }

        /// <summary>
        /// Queries the control's callbacks. One that throws is reported and shows nothing: a
        /// control whose getVisible or getEnabled throws is not shown, the others keep the control.
        /// </summary>
        private void Query(XElement control)
        {
            var id = (string)control.Attribute("id");
            var ribbonControl = new RibbonControl(id);
            var errors = new List<string>();
            object Get(string attribute, string callback, object fallback)
            {
                try
                {
                    return control.Attribute(callback) != null ? Call((string)control.Attribute(callback), ribbonControl)
                        : control.Attribute(attribute) == null ? fallback
                        : attribute == "image" ? Call(loadImage, (string)control.Attribute("image")) : (string)control.Attribute(attribute);
                }
                catch (Exception ex)
                {
                    errors.Add(callback + ": " + ex.GetType().Name + " " + ex.Message);
                    return callback == "getVisible" || callback == "getEnabled" ? (object)false : null;
                }
            }
            var visible = (bool)Get("visible", "getVisible", true);
            var enabled = (bool)Get("enabled", "getEnabled", true);
            clickable[id] = visible && enabled;
            var state = id + " \"" + Get("label", "getLabel", "") + "\" " + (visible ? "visible" : "hidden") + " " + (enabled ? "enabled" : "disabled");
            if (Get("image", "getImage", null) is Bitmap bitmap)
            {
                state += " image=" + Describe(bitmap);
            }
            foreach (var tip in new[] { "screentip", "supertip" })
            {
                var text = Get(tip, "get" + char.ToUpper(tip[0]) + tip.Substring(1), null);
                state += text == null ? "" : " " + tip + "=\"" + text + "\"";
            }
            states[id] = state + string.Concat(errors.Select(error => " error in " + error));
        }

        private object Call(string callback, object argument)
        {
            try
            {
                return ribbon.GetType().GetMethod(callback).Invoke(ribbon, new[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>Size and a checksum of the pixels, so a changed image shows.</summary>
        private static string Describe(Bitmap bitmap)
        {
            long sum = 17;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    sum = sum * 31 + bitmap.GetPixel(x, y).ToArgb();
                }
            }
            return bitmap.Width + "x" + bitmap.Height + "#" + (sum & 0xffffff).ToString("x6");
        }
    }
}
