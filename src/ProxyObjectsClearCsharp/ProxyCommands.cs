/*
 * Registers the ProxyInfo, ProxyExplode, ProxyRemove and ProxyClear commands with AutoCAD through
 * the assembly-level CommandClass attribute, each paired with a LISP function of matching name.
 * Every entry point only forwards to static ProxyFunctionality routines, so a command and its LISP
 * twin run the same code. ProxyClear chains explosion and then removal.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using obvaRex;


[assembly: CommandClass(typeof(ProxyObjectsClear.ProxyCommands))]
namespace ProxyObjectsClear
{
    public class ProxyCommands
    {
        [CommandMethod("ProxyInfo", CommandFlags.Modal)]
        public static void cmd_ProxyShow()
        {
            ProxyFunctionality.Proxy_ShowInfo();
        }

        [LispFunction("ProxyInfo")]
        public static ResultBuffer lisp_ProxyShow()
        {
            ProxyFunctionality.Proxy_ShowInfo();
            // A null ResultBuffer reaches the calling LISP expression as nil.
            return null;
        }

        [CommandMethod("ProxyExplode", CommandFlags.Modal)]
        public static void cmd_ProxyExplode()
        {
            ProxyFunctionality.Proxy_ExplodeAllProxyEntities(true);
        }

        [LispFunction("ProxyExplode")]
        public static ResultBuffer lisp_ProxyExplode()
        {
            ProxyFunctionality.Proxy_ExplodeAllProxyEntities(true);
            return null;
        }


        [CommandMethod("ProxyRemove", CommandFlags.Modal)]
        public static void cmd_ProxyRemove()
        {
            ProxyFunctionality.Proxy_RemoveAllProxyObjests(true);
        }

        [LispFunction("ProxyRemove")]
        public static ResultBuffer lisp_ProxyRemove()
        {
            ProxyFunctionality.Proxy_RemoveAllProxyObjests(true);
            return null;
        }


        [CommandMethod("ProxyClear", CommandFlags.Modal)]
        public static void cmd_ProxyClear()
        {
            // Explosion runs before removal here and receives false, whereas the standalone
            // ProxyExplode command passes true.
            ProxyFunctionality.Proxy_ExplodeAllProxyEntities(false);
            ProxyFunctionality.Proxy_RemoveAllProxyObjests(true);
        }

        /// <summary>
        /// The LISP name has a leading underscore, and this variant passes false to both calls,
        /// while the ProxyClear command passes true to the removal.
        /// </summary>
        [LispFunction("_ProxyClear")]
        public static ResultBuffer lisp_ProxyClear(ResultBuffer buffer)
        {
            ProxyFunctionality.Proxy_ExplodeAllProxyEntities(false);
            ProxyFunctionality.Proxy_RemoveAllProxyObjests(false);
            return null;
        }
    }
}
