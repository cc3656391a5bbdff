/*
 * Queues requests to read text or bytes from a URL or a local file and hands the result to a
 * callback, along with extra values the caller supplied. Each public Load method fills a
 * LoadRequest and appends it under loadRequestLock. Update starts at most one request per frame:
 * it takes the oldest and starts the coroutine that matches its type, as long as fewer than 36 are
 * running. Every coroutine fetches through WWW when the path contains "://" and reads from disk
 * otherwise, then lowers loadCount under loadNextLock before calling back. Requests start in queue
 * order, but callbacks can arrive in any order because downloads overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;

/// <summary>
/// StartCoroutine is a MonoBehaviour method, so the loader runs as a component, and Unity calls its
/// Update once per frame.
/// </summary>
internal class WWWLoader : MonoBehaviour
{
    /// <summary>
    /// Set by Inst on first access and null until then.
    /// </summary>
    private static WWWLoader _inst = null;
    public static WWWLoader Inst
    {
        get
        {
            // Unity's overloaded == also treats a destroyed component as null, so after the
            // loader's GameObject is destroyed the next access builds a fresh loader with an empty
            // queue.
            if (_inst == null)
            {
                _inst = new GameObject("WWWLoader").AddComponent<WWWLoader>();
            }

            return _inst;
        }
    }

    /// <summary>
    /// Number of coroutines started by Update that have not yet reached their decrement; Update
    /// starts no new one while this is 36 or more.
    /// </summary>
    private Int32 loadCount = 0;
    /// <summary>
    /// Guards loadRequests between the Load methods, which append, and Update, which removes.
    /// </summary>
    object loadRequestLock = new object();
    /// <summary>
    /// Guards loadCount; Update holds it across the whole check-and-start step, and each coroutine
    /// takes it to decrement.
    /// </summary>
    object loadNextLock = new object();
    /// <summary>
    /// Pending requests in arrival order: Add appends at the end and Update takes index 0, so the
    /// oldest starts first.
    /// </summary>
    List<LoadRequest> loadRequests = new List<LoadRequest>();

    private void Update()
    {
        lock (loadNextLock)
        {
            // Both conditions are needed. With 36 loads running, a queued request waits; the first
            // frame after any coroutine decrements lets one more start. For example, 36 running
            // and 5 queued become 36 running and 4 queued once one finishes.
            if (loadCount < 36 && loadRequests.Count > 0)
            {
                // Counted before the coroutine starts, so the slot is taken even though the
                // download itself begins later.
                loadCount++;
                LoadRequest loadReq = null;

                // The same lock as the adders; only this method removes, so the count read above
                // cannot fall to zero before the lock is taken.
                lock (loadRequestLock)
                {
                    loadReq = loadRequests[0];
                    loadRequests.RemoveAt(0);
                }

                // Each type reads its own subset of the request's fields; fields a type doesn't
                // use keep their defaults and are ignored.
                switch (loadReq.type)
                {
                    case LoadRequestType.LOAD_REQUEST_STRING:
                        StartCoroutine(LoadStringInternal(loadReq.path, loadReq.stringCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_STRING_CALLBACK:
                        StartCoroutine(LoadStringInternal(loadReq.path, loadReq.actionCallback, loadReq.action,
                            loadReq.stringActionCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.byteCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_INDEX:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.index, loadReq.byteIntCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_DOUBLE_INDEX:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.index, loadReq.index2, loadReq.byteIntIntCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_TRIPLE_INDEX:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.index, loadReq.index2, loadReq.index3, loadReq.byteIntIntIntCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_CALLBACK:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.index, loadReq.actionCallback, loadReq.action, loadReq.byteIntActionCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_STRING_INDEX:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.indexString, loadReq.index, loadReq.index2, loadReq.index3, loadReq.byteStringIntCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_STRING_STRING_INDEX:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.indexString, loadReq.indexString2, loadReq.index, loadReq.index2, loadReq.index3, loadReq.byteStringStringIntIntIntCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_STRING_STRING:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.indexString, loadReq.indexString2, loadReq.byteStringStringCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_STRING_STRING_INT:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.indexString, loadReq.indexString2, loadReq.index, loadReq.byteStringStringIntCallback));
                        break;
                    case LoadRequestType.LOAD_REQUEST_BYTES_INDEX_FIVE:
                        StartCoroutine(LoadBytesInternal(loadReq.path, loadReq.index, loadReq.index2, loadReq.index3, loadReq.index4, loadReq.index5, loadReq.byteIntFiveCallback));
                        break;
                    default:
                       break;
                }
            }
        }
    }

    /// <summary>
    /// Only queues the request; nothing is read until a later Update starts it, so the callback
    /// never runs during this call.
    /// </summary>
    public void LoadString(string path, Action<string> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_STRING;
        newReq.path = path;
        newReq.stringCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }

    /// <summary>
    /// The two actions are never called by the loader; they are stored on the request and passed
    /// back to callback unchanged, alongside the text.
    /// </summary>
    public void LoadString(string path, Action<Action> checkLoadComplete, Action onLoadComplete, Action<string, Action<Action>, Action> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_STRING_CALLBACK;
        newReq.path = path;
        newReq.actionCallback = checkLoadComplete;
        newReq.action = onLoadComplete;
        newReq.stringActionCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }

    /// <summary>
    /// Bytes counterpart of the plain LoadString; the callback gets null data when the path is null
    /// or empty or names no existing file.
    /// </summary>
    public void LoadBytes(string path, Action<byte[]> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES;
        newReq.path = path;
        newReq.byteCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    /// <summary>
    /// The index is stored on the request and handed back unchanged with the bytes, so one callback
    /// can tell many loads apart.
    /// </summary>
    public void LoadBytes(string path, int index, Action<byte[], int> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_INDEX;
        newReq.path = path;
        newReq.index = index;
        newReq.byteIntCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    public void LoadBytes(string path, int index1, int index2, Action<byte[], int, int> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_DOUBLE_INDEX;
        newReq.path = path;
        newReq.index = index1;
        newReq.index2 = index2;
        newReq.byteIntIntCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    public void LoadBytes(string path, int index1, int index2, int index3, Action<byte[], int, int, int> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_TRIPLE_INDEX;
        newReq.path = path;
        newReq.index = index1;
        newReq.index2 = index2;
        newReq.index3 = index3;
        newReq.byteIntIntIntCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    /// <summary>
    /// One of the three overloads whose callback also gets a success flag; the string and the three
    /// ints come back unchanged.
    /// </summary>
    public void LoadBytes(string path, string index1, int index2, int index3, int index4, Action<byte[], string, int, int, int, bool> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_STRING_INDEX;
        newReq.path = path;
        newReq.indexString = index1;
        newReq.index = index2;
        newReq.index2 = index3;
        newReq.index3 = index4;
        newReq.byteStringIntCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    /// <summary>
    /// Same as the string-and-three-ints load with a second string carried through; it also reports
    /// success.
    /// </summary>
    public void LoadBytes(string path, string index1, string index2, int index3, int index4, int index5, Action<byte[], string, string, int, int, int, bool> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_STRING_STRING_INDEX;
        newReq.path = path;
        newReq.indexString = index1;
        newReq.indexString2 = index2;
        newReq.index = index3;
        newReq.index2 = index4;
        newReq.index3 = index5;
        newReq.byteStringStringIntIntIntCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    /// <summary>
    /// The five ints travel in index through index5 and come back to the callback in the same
    /// order.
    /// </summary>
    public void LoadBytes(string path, int index1, int index2, int index3, int index4, int index5, Action<byte[], int, int, int, int, int> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_INDEX_FIVE;
        newReq.path = path;
        newReq.index = index1;
        newReq.index2 = index2;
        newReq.index3 = index3;
        newReq.index4 = index4;
        newReq.index5 = index5;
        newReq.byteIntFiveCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    /// <summary>
    /// No success flag here, so a failed file read shows only as null data.
    /// </summary>
    public void LoadBytes(string path, string index1, string index2, Action<byte[], string, string> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_STRING_STRING;
        newReq.path = path;
        newReq.indexString = index1;
        newReq.indexString2 = index2;
        newReq.byteStringStringCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    /// <summary>
    /// Third success-flag overload: two strings and one int come back with the bytes and the flag.
    /// </summary>
    public void LoadBytes(string path, string index1, string index2, int index3, Action<byte[], string, string, int, bool> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_STRING_STRING_INT;
        newReq.path = path;
        newReq.indexString = index1;
        newReq.indexString2 = index2;
        newReq.index = index3;
        newReq.byteStringStringIntCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }
    /// <summary>
    /// id is stored in index and, like the two actions, passed back to callback without the loader
    /// using it.
    /// </summary>
    public void LoadBytes(string path, int id, Action<Action> checkLoadComplete, Action onLoadComplete, Action<byte[], int, Action<Action>, Action> callback)
    {
        LoadRequest newReq = new LoadRequest();
        newReq.type = LoadRequestType.LOAD_REQUEST_BYTES_CALLBACK;
        newReq.path = path;
        newReq.index = id;
        newReq.actionCallback = checkLoadComplete;
        newReq.action = onLoadComplete;
        newReq.byteIntActionCallback = callback;

        lock (loadRequestLock)
        {
            loadRequests.Add(newReq);
        }
    }

    /// <summary>
    /// Coroutine for LOAD_REQUEST_STRING, started by Update on the loader's own component.
    /// </summary>
    IEnumerator LoadStringInternal(string path, Action<string> callback)
    {
        string data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            // Suspends the coroutine until WWW finishes; Unity resumes it on a later frame.
            yield return www;
            data = www.text;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllText(path);
        }

        // Frees the slot before calling back, so a callback that throws still leaves room for the
        // next queued request.
        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        // For a disk path this runs in the same frame Update started the coroutine; for a URL it
        // runs on a later frame.
        callback(data);
    }

    /// <summary>
    /// Same fetch as the plain text load; checkLoadComplete and onLoadComplete are only forwarded
    /// to callback.
    /// </summary>
    IEnumerator LoadStringInternal(string path, Action<Action> checkLoadComplete, Action onLoadComplete, Action<string, Action<Action>, Action> callback)
    {
        string data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.text;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllText(path);
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, checkLoadComplete, onLoadComplete);
    }

    /// <summary>
    /// Bytes version of the forwarding load; id rides along with the two actions.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, int id, Action<Action> checkLoadComplete, Action onLoadComplete, Action<byte[], int, Action<Action>, Action> callback)
    {
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllBytes(path);
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, id, checkLoadComplete, onLoadComplete);
    }

    /// <summary>
    /// Plain bytes load; an empty path or a missing file gives the callback null.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, Action<byte[]> callback)
    {
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllBytes(path);
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data);
    }
    /// <summary>
    /// The index is not used while loading; it is only passed back with the data.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, int index, Action<byte[], int> callback)
    {
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllBytes(path);
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, index);
    }
    /// <summary>
    /// Two-index variant; both ints come back in the order they were queued.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, int index1, int index2, Action<byte[], int, int> callback)
    {
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllBytes(path);
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, index1, index2);
    }
    /// <summary>
    /// Three-index variant with the same fetch and null rules as the other unflagged loads.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, int index1, int index2, int index3, Action<byte[], int, int, int> callback)
    {
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllBytes(path);
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, index1, index2, index3);
    }
    /// <summary>
    /// Unlike the plain byte loads, this one reports whether the load succeeded.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, string index1, int index2, int index3, int index4, Action<byte[], string, int, int, int, bool> callback)
    {
        // Starts true and is cleared only on a WWW error or a missing file. A null or empty path
        // skips both branches, so the callback gets null data with success still true.
        bool success = true;
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            // The bytes are taken before the error check, so on failure the callback receives
            // whatever WWW returned together with success false.
            data = www.bytes;

            // Any non-empty error text marks the load as failed.
            if (!string.IsNullOrEmpty(www.error))
            {
                success = false;
            }
        }
        else if (!string.IsNullOrEmpty(path))
        {
            if (File.Exists(path))
            {
                data = File.ReadAllBytes(path);
            }
            else
            {
                success = false;
            }
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, index1, index2, index3, index4, success);
    }

    /// <summary>
    /// Same success rules as the string-and-three-ints load, with a second string carried through.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, string index1, string index2, int index3, int index4, int index5, Action<byte[], string, string, int, int, int, bool> callback)
    {
        bool success = true;
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;

            if (!string.IsNullOrEmpty(www.error))
            {
                success = false;
            }
        }
        else if (!string.IsNullOrEmpty(path))
        {
            if (File.Exists(path))
            {
                data = File.ReadAllBytes(path);
            }
            else
            {
                success = false;
            }
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, index1, index2, index3, index4, index5, success);
    }
    /// <summary>
    /// Two strings come back with the bytes; a missing file or an empty path yields null.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, string index1, string index2, Action<byte[], string, string> callback)
    {
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllBytes(path);
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, index1, index2);
    }
    /// <summary>
    /// Success-flag variant with two strings and one int; its rules match the other two flagged
    /// loads.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, string index1, string index2, int index3, Action<byte[], string, string, int, bool> callback)
    {
        byte[] data = null;
        bool success = true;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;

            if (!string.IsNullOrEmpty(www.error))
            {
                success = false;
            }
        }
        else if (!string.IsNullOrEmpty(path))
        {
            if (File.Exists(path))
            {
                data = File.ReadAllBytes(path);
            }
            else
            {
                success = false;
            }
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, index1, index2, index3, success);
    }
    /// <summary>
    /// Five-int variant; like the other unflagged loads, an empty path or a missing file yields
    /// null data.
    /// </summary>
    IEnumerator LoadBytesInternal(string path, int index1, int index2, int index3, int index4, int index5, Action<byte[], int, int, int, int, int> callback)
    {
        byte[] data = null;

        if (!string.IsNullOrEmpty(path) && path.Contains("://"))
        {
            using WWW www = new WWW(path);
            yield return www;
            data = www.bytes;
        }
        else if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            data = File.ReadAllBytes(path);
        }

        lock (loadNextLock)
        {
            Inst.loadCount--;
        }

        callback(data, index1, index2, index3, index4, index5);
    }
}
