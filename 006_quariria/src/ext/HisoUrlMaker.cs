/*
 * Builds the query-string URL that opens a HISO form. The public MakeUrl asks the database for the
 * record's mode and for the forms host stub. The internal overload then joins the stub, the
 * module's form pieces and the fixed session, callback and version pieces held in the fields. The
 * resume path is fetched only in the resume modes.
 */
using System;
using quariria.helpers;
using lanvevel;

namespace quariria.ext
{
    public class HisoUrlMaker : IUrlMaker
    {
        readonly string _sessionKey;
        readonly string _callBackUrl;
        readonly string _hisoVerion;
        readonly string _hisoDictionaryVerion;

        /// <summary>
        /// Each default piece begins with '&amp;' except the session key, which follows the '&amp;'
        /// that MakeUrl inserts itself.
        /// </summary>
        public HisoUrlMaker() :
            this("hiso_sessionKey=<MYSESSIONKEY>",
                "&hiso_callbackURL=http://<MYHISOSERVICE>:<MYPORT>/LorviTors",
                "&hiso_hisoVersion=1.0",
                "&hiso_dictionaryVersion=1.0.0")
        { }

        public HisoUrlMaker(string sessionKey, string callbackUrl, string hisoVersion, string hisoDictionaryVerion)
        {
            _sessionKey = sessionKey;
            _callBackUrl = callbackUrl;
            _hisoVerion = hisoVersion;
            _hisoDictionaryVerion = hisoDictionaryVerion;
        }

        public virtual string MakeUrl(HISOConstants.HisoModules module, int moduleKey, string formsHost = "Healthlink")
        {
            // 1. ask database for the HISOMODE for the key
            string hisoMode = GetHisoMode(module, moduleKey);

            return MakeUrl(module, hisoMode, GetUrlStub(formsHost), () => GetResumePath(module, moduleKey));
        }

        /// <summary>
        /// The URL for the mode and forms host stub that the database gave; the resume path is
        /// asked for only when the form resumes.
        /// </summary>
        internal string MakeUrl(HISOConstants.HisoModules module, string hisoMode, string urlStub, Func<string> resumePath)
        {
            if (urlStub == "")
            {
                urlStub = "http://forms-server.example:5088";
            }
            // 2. if New then no method parm, else get resume path for the module
            string path = "";
            // The mode is matched in upper case but appended as given. For 'n' the URL ends with
            // '&hiso_mode=n&hiso_method=new'. For 'R' or 'P' it ends with the resume path, and any
            // other mode adds no path.
            switch (hisoMode.ToUpper())
            {
                case "N": path = "&hiso_method=new"; break;
                case "R": //alternatively return to other forms
                case "P": path = "&hiso_resumePath=" + resumePath(); break;
            }

            string mode = "&hiso_mode=" + hisoMode;
            var moduleSpecificUrl = new ModuleSpecificUrlFactory(module).GetModuleSpecificObject();

            // With NoModuleUrl every form piece is empty, so the URL becomes the stub followed by
            // '?&' and the shared session and version pieces.
            return urlStub + moduleSpecificUrl.FormName + "?"
                   + moduleSpecificUrl.FormDefinition + moduleSpecificUrl.FormVersion
                   + "&" + _sessionKey + _callBackUrl + _hisoVerion + _hisoDictionaryVerion + mode + path;
        }

        public string GetUrlStub(string carrier)
        {
            string url = "";
            DatabaseExtensions.with("exec dbo.GetWebFormsUrlStub @carrier"
                , "@carrier varchar(100)"
                , r => { url = DatabaseExtensions.to<string>("URLADDRESS", r); }
                , carrier);
            // Only one trailing slash is removed, so the stub joins the form path, which starts
            // with '/', without a double slash.
            return url.EndsWith("/") ? url.Substring(0, url.Length - 1) : url;
        }

        string GetHisoMode(HISOConstants.HisoModules module, int moduleKey)
        {
            string hisoMode = "N";
            // A key of zero or below skips the lookup and means a new form. If the procedure
            // returns no row, the mode also stays 'N'.
            if (moduleKey <= 0) return hisoMode;

            DatabaseExtensions.with("exec dbo.GetHisoMode @m, @mk",
                "@m varchar(15), @mk varchar(15)"
                , r => { hisoMode = DatabaseExtensions.to<string>("hisomode", r); }
                , module.ToString()
                , moduleKey.ToString());
            return hisoMode;
        }

        string GetResumePath(HISOConstants.HisoModules module, int moduleKey)
        {
            var path = "";
            // The path stays empty if the procedure returns no row.
            DatabaseExtensions.with("exec [dbo].[GetHISOParts] @m, @mk",
                "@m varchar(15), @mk varchar(15)"
                , r => { path = DatabaseExtensions.to<string>("resumepath", r); }
                , module.ToString()
                , moduleKey.ToString());

            return path;
        }
    }
}
