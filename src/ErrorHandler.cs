/*
 * Routes ServerException reports to whichever IVirtualErrorHandler was registered last; the
 * ErrorHandler itself is found in the scene on first use and cached.
 */
using UnityEngine;
using UnityEngine.UI;




public class ErrorHandler : MonoBehaviour
{

    public interface IVirtualErrorHandler
    {
        void OnError(ServerException e);
    }


    private static ErrorHandler _Instance;

    IVirtualErrorHandler virtualErrorHandler;
    public static ErrorHandler Instance
    {
        get
        {
            if (_Instance != null)
            {
                return _Instance;
            }
            else
            {
                // On first access, or after the cached object is destroyed, the scene is searched;
                // the result is null if no ErrorHandler exists.
                return _Instance = FindObjectOfType<ErrorHandler>();
            }


        }
    }

    public void SetVirtualErrorHandler(IVirtualErrorHandler v)
    {
        virtualErrorHandler = v;
    }
    public void ShowError(ServerException e)
    {

        // With no handler registered the error is dropped silently.
        if (virtualErrorHandler != null)
        {
            virtualErrorHandler.OnError(e);
        }

    }
}
