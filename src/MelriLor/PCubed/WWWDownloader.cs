/*
 * Runs WWW downloads as coroutines on this GameObject and calls back with the caller's context
 * once each one finishes. URLs ending in .unity3d, in any letter case, go through the asset-bundle
 * cache keyed by version and CRC; other URLs are plain WWW requests. The callback runs once the
 * WWW has yielded, whether it succeeded or failed, so callers must check its error.
 */
using UnityEngine;
using System.Collections;
using System;
using MelriLor.PCubed.Services;

namespace MelriLor.PCubed
{
    public class WWWDownloader : MonoBehaviour
    {
        public WWW DownloadPayload (PayloadDescription payloadDescription, object context, Action<object, WWW> onDownloadFinished)
        {
            WWW download = null;

            bool isAssetBundle = payloadDescription.URL.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase);

            if (isAssetBundle)
            {
#pragma warning disable 612
                download = WWW.LoadFromCacheOrDownload(payloadDescription.URL, payloadDescription.Version, payloadDescription.CRC);
#pragma warning restore 612
            }
            else
            {
                download = new WWW(payloadDescription.URL);
            }

            StartCoroutine (DoWWWDownload(download, context, onDownloadFinished));

            return download;
        }

        public void DownloadWWW(WWW www, object context, Action<object, WWW> onDownloadFinished)
        {
            StartCoroutine (DoWWWDownload (www, context, onDownloadFinished));
        }

        public IEnumerator DoWWWDownload (WWW www, object context, Action<object, WWW> onDownloadFinished)
        {
            yield return www;
            if (onDownloadFinished != null)
            {
                onDownloadFinished (context, www);
            }
        }
    }
}
