/*
 * Holds one shared map of controller names to allowed action names; Init replaces it and Exists
 * looks up a pair, returning false before Init runs.
 */
using System.Collections.Generic;

namespace FrameSDK.Authorizes
{
    public static class PermissActions
    {
        #region Fields
        static IDictionary<string, HashSet<string>> controllers;
        #endregion

        #region Methods
        public static void Init(IDictionary<string, HashSet<string>> cons)
        {
            controllers = cons;
        }

        public static bool Exists(string controllerName, string actionName)
        {
            if (controllers == null || !controllers.ContainsKey(controllerName))
            {
                return false;
            }

            // A controller mapped to a null set also yields false.
            return controllers[controllerName]?.Contains(actionName) ?? false;
        }
        #endregion
    }
}
