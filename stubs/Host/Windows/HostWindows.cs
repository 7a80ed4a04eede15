// Stand-in for the CAD host's window services (EvnoTec.ZaldeLix.Windows, .GraphicsInterface, .Internal):
// context menus and transient graphics. There is no drawing window: transients are kept in a list.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;

namespace EvnoTec.ZaldeLix.Windows
{
    public class MenuItem
    {
        public MenuItem(string value) { Text = value; }
        public MenuItem(string value, Icon icon) { Text = value; Icon = icon; }
        public string Text { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
        public bool Visible { get; set; } = true;
        public Icon Icon { get; set; }
        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();
        public event EventHandler Click;

        /// <summary>Runs the item's click handlers, as the host does when the user picks it.</summary>
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class MenuItemCollection : Collection<MenuItem> { }

    public class ContextMenuExtension : IDisposable
    {
        public string Title { get; set; }
        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();
        public event EventHandler Popup;

        /// <summary>Raised by the host each time the menu opens.</summary>
        public void RaisePopup() => Popup?.Invoke(this, EventArgs.Empty);

        public void Dispose() { }
    }
}

namespace EvnoTec.ZaldeLix.GraphicsInterface
{
    public enum TransientDrawingMode
    {
        DirectShortTerm = 0,
        DirectTopmost = 1,
        Highlight = 2,
        Main = 3,
        Sprite = 4,
        Contrast = 5,
    }

    /// <summary>Temporary graphics over the drawing; the stand-in keeps them in a list.</summary>
    public class TransientManager : IDisposable
    {
        private static TransientManager s_current;
        private readonly List<Entity> m_transients = new List<Entity>();

        public static TransientManager CurrentTransientManager =>
            s_current == null || s_current.IsDisposed ? s_current = new TransientManager() : s_current;

        public bool IsDisposed { get; private set; }
        public IReadOnlyList<Entity> Transients => m_transients;

        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (IsDisposed || !(drawable is Entity entity) || m_transients.Contains(entity)) return false;
            m_transients.Add(entity);
            return true;
        }

        public bool AddTransient(Entity entity, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (IsDisposed || m_transients.Contains(entity)) return false;
            m_transients.Add(entity);
            return true;
        }

        public bool EraseTransient(Entity entity, IntegerCollection viewportNumbers) => !IsDisposed && m_transients.Remove(entity);
        public void UpdateTransient(Entity entity, IntegerCollection viewportNumbers) { }

        public void Dispose()
        {
            m_transients.Clear();
            IsDisposed = true;
        }
    }

    public abstract class Drawable : Runtime.RXObject { }

    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    public class WorldGeometry
    {
        public bool Draw(Drawable value) => true;
        public bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker) => true;
    }

    public enum Brush
    {
        Default = 0,
        Solid = 1,
    }

    public static class Brushes
    {
        public static Brush Default => Brush.Default;
        public static Brush Solid => Brush.Solid;
    }
}

namespace EvnoTec.ZaldeLix.Internal
{
    public static class Utils
    {
        /// <summary>Gives the keyboard focus to the drawing view (the stand-in has none).</summary>
        public static void SetFocusToDwgView() { }
    }
}
