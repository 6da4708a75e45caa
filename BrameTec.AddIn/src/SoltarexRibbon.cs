/*
 * Supplies the Office ribbon for the add-in. Word calls GetCustomUI to get the ribbon XML, which
 * is read from an embedded resource. Ribbon_Load then hands over the ribbon object, and it is kept
 * so that later state changes can invalidate it. Each get callback reads state from
 * Globals.ThisAddIn when Word asks, so visibility, labels and images follow sign-in, account,
 * config and spelling state. Click callbacks pass their work to Globals.ThisAddIn, mostly through
 * RunCommand with a command name. Those that change what the ribbon shows call RenderRibbon
 * afterwards, so Word queries the get callbacks again.
 */
using Office = Microsoft.Office.Core;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Security.Policy;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;


namespace BrameTec.AddIn
{
    /// <summary>
    /// Office calls the callbacks named in the ribbon XML by name through COM, so the class must be
    /// COM-visible and each callback must keep its public name and signature.
    /// </summary>
    [ComVisible(true)]
    public class SoltarexRibbon : Office.IRibbonExtensibility
    {
        /// <summary>
        /// Only Ribbon_Load sets this, so it is null until then; RenderRibbon checks for that.
        /// </summary>
        private Office.IRibbonUI ribbon;
        public SoltarexRibbon()
        {
        }

        #region IRibbonExtensibility Members

        public string GetCustomUI(string ribbonID)
        {
            // The name is matched against the assembly's embedded resource names without regard to
            // case; if nothing matches, Office receives null.
            return GetResourceText("BrameTec.AddIn.SoltarexRibbon.xml");
        }

        #endregion

        #region Ribbon Callbacks

        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
        }

        public Bitmap Ribbon_GetPremiumBadgeImage(Office.IRibbonControl ctrl)
        {
            Bitmap img = Properties.Resources.premium;
            int premiumSuggestionsNumber = Globals.ThisAddIn.NumberOfPremiumSuggestions;
            // Counts of 100 or more show as "+99", so the badge text is at most three characters;
            // for example 7 gives "7" and 250 gives "+99".
            string premiumSuggestions = (premiumSuggestionsNumber < 100) ? premiumSuggestionsNumber.ToString() : "+99";

            // With no suggestions, or when signed out, the icon is returned without a badge.
            if (premiumSuggestionsNumber > 0 && Globals.ThisAddIn.IsLogged)
            {
                // Creating graphics for badge render
                Graphics g = Graphics.FromImage(img);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                // Creating badge rounded rectangle area
                // Size determined with trial and error to align with premium icon
                int x = 15;
                // The badge is a 17 by 11 pixel pill at (15, 18) with corner radius 5. The corner
                // arcs have diameter 10, which leaves a 7-pixel straight top edge and a 1-pixel
                // straight side.
                int y = 18;
                int width = 17;
                int height = 11;
                Brush brush = new SolidBrush(System.Drawing.ColorTranslator.FromHtml("#BF00E3"));
                GraphicsPath gp = RoundedRect(new Rectangle(x, y, width, height), 5);
                g.FillPath(brush, gp);

                // Fonts and size calculations determined with trial and error
                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                // With both alignments centered, the point given to DrawString is the centre of
                // the text. That point is x 23.5 for two or more characters or 24.5 for one, and y
                // 23, close to the badge centre of 15+17/2=23.5 and 18+11/2=23.5.
                sf.LineAlignment = StringAlignment.Center;
                // font size calculated from badge height
                using (Font font = new Font("Open Sans", 9, FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    // trial and error to fit to the rounded rectangle
                    g.DrawString(premiumSuggestions, font, Brushes.White, (premiumSuggestions.Length>1?23.5f:24.5f), 23, sf);
                }
                // Dispose things
                sf.Dispose();
                gp.Dispose();
                brush.Dispose();
                g.Dispose();
            }
            return img;
        }
        public bool GetSignInVisible(Office.IRibbonControl control)
        {
            return !Globals.ThisAddIn.IsLogged;
        }

        public bool GetSignOutVisible(Office.IRibbonControl control)
        {
            return Globals.ThisAddIn.IsLogged;
        }

        public bool GetPremiumSoltarexVisible(Office.IRibbonControl control)
        {
            // While AccountStatus is null, the upgrade button stays hidden even for a signed-in
            // user.
            return (Globals.ThisAddIn.IsLogged && Globals.ThisAddIn.AccountStatus != null && !Globals.ThisAddIn.AccountStatus.isPremium);
        }

        public bool GetViewStatsVisible(Office.IRibbonControl control)
        {
            // While Config is null, the stats button stays hidden even for a signed-in user.
            return (Globals.ThisAddIn.IsLogged && Globals.ThisAddIn.Config != null && Globals.ThisAddIn.Config.ShowStatsButton);
        }

        public bool GetDevelopmentModeVisible(Office.IRibbonControl control)
        {
            // Shown only to signed-in users whose email ends with a fixed domain, and hidden again
            // once development mode is on.
            return (Globals.ThisAddIn.IsLogged && Globals.ThisAddIn.UserEmail.EndsWith("@soltarex.com") && !Globals.ThisAddIn.IsDevelopmentMode);
        }

        public bool GetActionsEnabled(Office.IRibbonControl control)
        {
            return Globals.ThisAddIn.IsLogged;
        }

        public string GetPremiumLabel(Office.IRibbonControl control)
        {
            return "Upgrade to Premium";
        }
    
        //Btn's callbacks

        public void SignInBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.RunCommand("SignIn");
        }

        public void SignOutBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.RunCommand("SignOut");
        }

        public void ManageAccountBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.ShowMyAccount();
        }

        public void OpenSentencePaletteBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.RunCommand("SentencePalette");
        }

        public void OpenTitleGeneratorBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.RunCommand("TitleGenerator");
        }

        public void OpenParaphraserBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.RunCommand("Paraphraser");
        }

        public void RunCheckDocumentBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.RunCommand("CheckDocument");
        }

        public void RunCheckParagraphBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.RunCommand("CheckParagraph");
        }

        public void RunTrackChangesBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.RunCommand("TrackChanges");
        }

        public void ViewStatsBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.ShowStats();
        }

        public void AboutSoltarexBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.ShowAbout();
        }

        public void PremiumSoltarexBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.ShowPremium();
        }

        public void DevelopmentModeBtn_Click(Office.IRibbonControl control)
        {
            // The flag is set before activation and the ribbon is invalidated afterwards. On the
            // next query GetDevelopmentModeVisible returns false, so the button disappears.
            Globals.ThisAddIn.IsDevelopmentMode = true;
            Globals.ThisAddIn.ActivateDevelopmentMode();
            this.RenderRibbon();
        }
        

        public void Ribbon_UpdateChangePremiumSuggestions()
        {
            // Invalidates only the upgrade button, so Ribbon_GetPremiumBadgeImage redraws the
            // badge with the current count. It relies on Ribbon_Load having stored the ribbon.
            this.ribbon.InvalidateControl("premiumSoltarexBtn");
        }

        public void ProofreadBtn_Click(Office.IRibbonControl control) {
            // After the mode is set, RenderRibbon lets the menu label and the spelling toggle's
            // visibility follow the new value.
            Globals.ThisAddIn.SetLanguageFeedback("proofread");
            // needed for updates because this method is invoked from callback
            this.RenderRibbon();
        }

        public void FullEditBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.SetLanguageFeedback("full");
            // needed for updates because this method is invoked from callback
            this.RenderRibbon();
        }

        //Dropdown's callbacks

        public void RunSwitchSpellingModeBtn_Click(Office.IRibbonControl control)
        {
            // After the spelling mode changes, RenderRibbon makes Word ask again for the flag
            // image, screentip and supertip.
            Globals.ThisAddIn.SwitchSpellingMode();
            // needed for updates because this method is invoked from callback
            this.RenderRibbon();
        }

        public void RunSwitchToBritishSpellingModeBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.SetSpellingMode("british");
            // needed for updates because this method is invoked from callback
            this.RenderRibbon();
        }

        public void RunSwitchToAmericanSpellingModeBtn_Click(Office.IRibbonControl control)
        {
            Globals.ThisAddIn.SetSpellingMode("american");
            // needed for updates because this method is invoked from callback
            this.RenderRibbon();
        }

        // ToggleButton's methods called by ribbon

        public string GetSwitchSpellingModeScreentip(Office.IRibbonControl control)
        {
            String spellingMode = Globals.ThisAddIn.SpellingMode;
            // Upper-cases the first letter of the stored mode, so "british" becomes "British
            // Spelling".
            return $"{char.ToUpper(spellingMode[0])}{spellingMode.Substring(1)} Spelling";
        }

        public string GetSwitchSpellingModeSupertip(Office.IRibbonControl control)
        {
            String spellingMode = Globals.ThisAddIn.SpellingMode;
            // Any mode other than "british" is treated as American, so in that case the offered
            // alternative is British.
            String alternateMode = ((spellingMode=="british")? "American" : "British");
            return $"Using {char.ToUpper(spellingMode[0])}{spellingMode.Substring(1)} English, click to change to {alternateMode}.";
        }

        public bool GetSwitchSpellingModeVisible(Office.IRibbonControl control)
        {
            // The spelling toggle appears only to a signed-in user in full edit mode.
            return (Globals.ThisAddIn.IsLogged && Globals.ThisAddIn.LanguageFeedback == "full");
        }

        public Bitmap GetSwitchSpellingModeImage(Office.IRibbonControl ctrl)
        {
            String spellingMode = Globals.ThisAddIn.SpellingMode;
            // Any mode other than "british" shows the US flag.
            return (spellingMode == "british") ? Properties.Resources.uk_flag : Properties.Resources.usa_flag;            
        }

        public string GetLanguageFeedbackMenuLabel(Office.IRibbonControl control)
        {
            // Any value other than "proofread" is labelled as full edit.
            return Globals.ThisAddIn.LanguageFeedback == "proofread" ? "Proofread Mode" : "Full Edit Mode";
        }

        public string GetLanguageFeedbackMenuContent(Office.IRibbonControl control) {
            // Dynamic menu XML is built each time Word asks for it. Its onAction names must match
            // the public methods ProofreadBtn_Click and FullEditBtn_Click.
            return @"
                <menu xmlns=""http://schemas.microsoft.com/office/2006/01/customui"" title=""Language Feedback"" itemSize=""large"">
                   <button id=""proofreadBtn"" label=""Proofread"" description=""Get edits across grammar, vocabulary, punctuation, spelling, and style."" onAction=""ProofreadBtn_Click"" />
                   <button id=""fullEditBtn"" label=""Full Edit"" description=""Get the above plus sentence edits in word order and phrasing."" onAction=""FullEditBtn_Click""/>
                </menu>";
        }

        #endregion

        #region Helpers

        private static string GetResourceText(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] resourceNames = asm.GetManifestResourceNames();
            for (int i = 0; i < resourceNames.Length; ++i)
            {
                // Only the first name that matches without regard to case is read, and its whole
                // stream is returned as text.
                if (string.Compare(resourceName, resourceNames[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader resourceReader = new StreamReader(asm.GetManifestResourceStream(resourceNames[i])))
                    {
                        if (resourceReader != null)
                        {
                            return resourceReader.ReadToEnd();
                        }
                    }
                }
            }
            return null;
        }

        private GraphicsPath RoundedRect(Rectangle bounds, int radius)
        {
            // Builds the outline from four quarter arcs in clockwise order, each inside a square
            // with a side of twice the radius set in a corner of the bounds. The path joins
            // consecutive arcs with straight lines, and CloseFigure joins the last arc back to the
            // first.
            int diameter = radius * 2;
            Size size = new Size(diameter, diameter);
            Rectangle arc = new Rectangle(bounds.Location, size);
            GraphicsPath path = new GraphicsPath();

            // A zero radius skips the arcs and adds the plain rectangle.
            if (radius == 0)
            {
                path.AddRectangle(bounds);
                return path;
            }

            // top left arc  
            path.AddArc(arc, 180, 90);

            // top right arc  
            arc.X = bounds.Right - diameter;
            // For the badge bounds (15, 18, 17, 11) and radius 5, the arc squares are 10 by 10.
            // They sit at x 15 or 22 and y 18 or 19, since 32-10=22 and 29-10=19.
            path.AddArc(arc, 270, 90);

            // bottom right arc  
            arc.Y = bounds.Bottom - diameter;
            path.AddArc(arc, 0, 90);

            // bottom left arc 
            arc.X = bounds.Left;
            path.AddArc(arc, 90, 90);

            path.CloseFigure();
            return path;
        }

        // custom images
        public Bitmap GetImage(string name)
        {
            // Returns the named resource cast to Bitmap; ResourceManager gives null for a name it
            // does not hold.
            return (Bitmap)Properties.Resources.ResourceManager.GetObject(name);
        }
        // called after state done in Globals
        public void RenderRibbon()
        {
            // Does nothing before Ribbon_Load has run. Invalidate makes Word query every get
            // callback again the next time the ribbon is shown.
            if (ribbon != null)
            {
                ribbon.Invalidate();
            }
        }
        #endregion
    }
}
