/*
 * Identifies an overlay by prototype name, overlay name and model URL, and may hold a reference to
 * the live overlay it stands for. Equality works between stubs and also between a stub and an
 * overlay, so either can be matched against the other through IObjectId.
 */
using System;
using MelnoNo.BasicRuntime.Overlays;
using Shared.CCF3;
using Shared.Classes;

namespace MelnoNo.BasicRuntime.Domain
{
  public class OverlayStub : IObjectId
  {
    /// <summary>
    /// Null until assigned from within the assembly; Position depends on it.
    /// </summary>
    internal Overlay _overlay;

    public string PrototypeName { get; private set; }
    public string OverlayName { get; private set; }

    public Overlay Overlay => _overlay;

    public OverlayStub(string prototypename, string overlayname, ModelUrl url)
    {
      this.PrototypeName = prototypename;
      this.OverlayName = overlayname;
      this.Url = url;
    }

    public ObjectIdType Type => ObjectIdType.Overlay;

    public Location Position
    {
      get
      {
        // With no overlay attached, the stub has no position.
        if (_overlay == null)
        {
          return null;
        }

        return _overlay.Position;
      }
    }

    public ModelUrl Url { get; internal set; }

    public override bool Equals(object obj)
    {
      return Equals(obj as IObjectId);
    }

    public bool Equals(IObjectId other)
    {
      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      // Unequal types are rejected before any cast is tried.
      if (other.Type != this.Type)
      {
        return false;
      }

      // Two stubs are equal when all three identifying fields match.
      OverlayStub overlayStub = other as OverlayStub;
      if (overlayStub != null)
      {
        return object.Equals(overlayStub.OverlayName, this.OverlayName) &&
               object.Equals(other.Url, this.Url) &&
               object.Equals(overlayStub.PrototypeName, this.PrototypeName);
      }
      else
      {
        // Against a live overlay, its PrototypeName has this suffix removed before comparing, so a
        // stub can equal the overlay it names.
        Overlay overlay = other as Overlay;
        return overlay != null && (object.Equals(overlay.Name, this.OverlayName) &&
               object.Equals(overlay.Url, this.Url) &&
               object.Equals(overlay.PrototypeName.Replace("_static_CCO_Prototype42", ""), this.PrototypeName));
      }
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Hashes the same three fields as Equals, with null counted as 0; unchecked lets the
        // multiply by 397 wrap instead of throwing.
        int result = (this.PrototypeName != null ? this.PrototypeName.GetHashCode() : 0) * 397;
        result = (result ^ (this.OverlayName != null ? this.OverlayName.GetHashCode() : 0)) * 397;
        return (result ^ (this.Url != null ? this.Url.GetHashCode() : 0));
      }
    }

    public static bool operator ==(OverlayStub left, OverlayStub right)
    {
      // object.Equals returns true for two nulls and false for one null before calling the virtual
      // Equals.
      return object.Equals(left, right);
    }

    public static bool operator !=(OverlayStub left, OverlayStub right)
    {
      return !object.Equals(left, right);
    }

  }
}
