using static CyriMex.Runtime.Modules.TSO.Services.ServiceLocator;
using UnityEngine;
using CyriMex.Runtime.Modules.TSO;

namespace CyriMex.Runtime.Components
{
   /// <summary>
   /// Unity runs the static constructor when the editor loads scripts, so registration happens
   /// without any scene code calling it.
   /// </summary>
   [UnityEditor.InitializeOnLoad]
   static class EditorTypeRegistration {
       private static nint[] registeredHandles;

       static EditorTypeRegistration() {
         int start = 0, status = 0, end = 0;
         RegisterTypes(ref start, ref status, ref end);
       }



       static void RegisterTypes (ref int start, ref int status, ref int end) {

         // One repository instance is registered under both service interfaces, so either lookup
         // yields the same object.
         var registry = new Modules.TSO.TsoDataRepository();

         Register<ITsoDataService>(registry);
         Register<ITsoLoginService>(registry);


         // status becomes 1 only after both Register calls return.
         status = 1;



       }
   }
}
