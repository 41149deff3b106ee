/*
 * Owns a native resource handle created for a resource class. A Feed can take or release the
 * handle, and Records can be exported into it with a tag and port. As in Record, the finalizer
 * only adds a live handle to the static _disposed list, while Dispose deletes the handle and
 * zeroes the field.
 */
using System;
using System.Collections.Generic;

namespace Toast.Chameleon
{
  public class Resource : IDisposable
  {
      public static List<IntPtr> _disposed = new List<IntPtr>();

    public Resource (int resourceClass)
    {
      Skin.TCMValue val = Skin.NULL;
      _resource = Skin.TCMCreateResource (0, ref val, resourceClass);
    }

    internal Resource (IntPtr resource)
    {
      _resource = resource;
    }

    ~Resource ()
    {
        if (_resource != IntPtr.Zero) {
            _disposed.Add(_resource);
            _resource = IntPtr.Zero;
        }
        Dispose ();
    }

    public void Dispose ()
    {
      if (_resource != IntPtr.Zero) {
        Skin.TCMDeleteResource (_resource);
      }
      _resource = IntPtr.Zero;
    }

    /// <summary>
    /// Sends both resource handles to the feed. tag starts at -1 and is returned as the native call
    /// leaves it.
    /// </summary>
    public int Take (Feed feed, Resource resource)
    {
      int tag = -1;
      Skin.TCMTakeResource (feed._feed, new IntPtr[]{_resource, resource._resource}, ref tag);

      return tag;
    }

    public void Release (Feed feed)
    {
      Skin.TCMReleaseResource (feed._feed, _resource);
    }

    public void Export(Record record, int tag, int port)
    {
      Skin.TCMExportResource (_resource, record._record, tag, port);
    }

    internal IntPtr _resource;
  }
}
