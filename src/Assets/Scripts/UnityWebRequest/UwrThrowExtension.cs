/*
 * Turns a failed UnityWebRequest into an exception carrying the error text and the request's
 * absolute URI.
 */
using System;
using UnityEngine.Networking;

namespace Core.DefaultBehaviours
{
    public static class UwrThrowExtension
    {
        public static void ThrowIfError(this UnityWebRequest uwr)
        {
            // Success means neither an HTTP nor a network error is flagged.
            if (!uwr.isHttpError && !uwr.isNetworkError) { return; }
            
            throw new Exception("UWR Error : " + uwr.error + " (" + uwr.uri.AbsoluteUri + ")");
        }
    }
}
