/*
 * Groups one VisualStylePart with optional child parts, and on construction sets each child's
 * Element to the main part. Disposing the element disposes the main part and every non-null child,
 * then clears the references; only an explicit Dispose does this work, because the finalizer
 * passes false and the guard skips everything.
 */
using System;

namespace TelsaNex.VisualStyles
{
  /// <summary>
  /// Summary description for VisualStyleElement
  /// </summary>
  internal sealed class VisualStyleElement : IDisposable
  {
    private VisualStylePart   _element;
    private VisualStylePart[] _parts;
  
    private bool _disposed;

    public VisualStyleElement(VisualStylePart element)
    {
      _element = element;
      _element.Element = element;
    }

    public VisualStyleElement(VisualStylePart element, VisualStylePart[] parts)
    {
      _element = element;
      _element.Element = element;
      _parts = parts;
      // The parts array must not be null, or this loop throws.
      for (int i = 0; i < _parts.Length; i++)
      {
        _parts[i].Element = _element;
      }
   }

    ~VisualStyleElement()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }


    #region Implementation of IDispose

    internal void Dispose(bool disposing)
    {
      // The _disposed flag makes later calls do nothing.
      if (disposing && !_disposed)
      {
        this.Element.Dispose();
        if (_parts != null)
        {
          for (int i = 0; i < _parts.Length; i++)
          {
            if (_parts[i] != null)
            {
              _parts[i].Dispose();
              _parts[i] = null;
            }
          }
        }
        _element   = null;
        _parts     = null;
        _disposed  = true;
      }
    }

    #endregion

    #region Model

    #region Properties

    public VisualStylePart Element
    {
      get { return _element; }
    }

    public VisualStylePart[] Parts
    {
      get { return _parts; }
    }
    #endregion
    #endregion
  }
}
