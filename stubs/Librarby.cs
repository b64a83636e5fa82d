// Replacement for the companion mod's API (Librarby): deflating an object shrinks it to nothing.
using UnityEngine;

namespace Librarby
{
    public static class LibrarbyAPI
    {
        // False for null or an object already deflated; otherwise deflates it and returns true.
        public static bool Deflate(GameObject go)
        {
            if (go == null || go.transform.localScale.sqrMagnitude == 0f) return false;
            go.transform.localScale = Vector3.zero;
            return true;
        }
    }
}
