/*
 * Extension helpers for WinForms controls, GDI geometry structs, enum attributes, collections,
 * processes and Rx streams. The WithSuspend helpers share one static SuspensionCounter keyed by
 * control and suspension type. They call SuspendLayout or SuspendUpdate only when Increment
 * returns true, and resume only when Decrement returns true, so nested scopes on the same control
 * pair up. The geometry helpers build and return new structs, except Offset and Slice, which take
 * the rectangle by ref and change the caller's variable. The Invoke wrappers marshal delegates
 * onto the control's UI thread, either synchronously or as a Task.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GUICore.Controls;
using infinity;
using infinity.helpers;
using JetBrains.Annotations;
using PKCore;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Reactive;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Runtime.CompilerServices;

namespace GUICore
{
/// <summary>
/// Static so that each method can be called as an extension on WinForms, GDI, enum, Rx and
/// collection types.
/// </summary>
public static class Extensions
{
/// <summary>
/// Picks which corner of a rectangle toRect places on a point, which corner Corner returns, and
/// which client corner the ContextMenuStrip Show uses.
/// </summary>
public enum ERectangleCorner
{
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}

#region Enums
// wrappers to simplify access to the enum helpers mechanism
// eg Color col = myenum.GetColour()
public static Color GetColour<T>(this T self, Color? defaultvalue = null) where T : Enum =>
    self.GetNameAndAttr<ColourAttribute>().Item2
        ?.colour ??
    defaultvalue ??
    Color.Transparent;

/// <summary>
/// Returns the attribute exactly as GetNameAndAttr yields it, with no fallback value as GetColour
/// has.
/// </summary>
public static DotStyleAttribute GetDotStyle<T>(this T self) where T : Enum =>
    self.GetNameAndAttr<DotStyleAttribute>().Item2;
#endregion

#region Control invocation
// simplify usage of Invoke when not caring for return value
public static void Invoke(this Control self, Action fn) => self.Invoke(new MethodInvoker(() => fn()));
// many controls need to access properties from multiple threads. 
public static T Invoke<T>(this Control self, Func<T> fn)
{
    // The lambda writes this captured local, and Control.Invoke blocks until the delegate has run,
    // so result is set before it is returned.
    T result = default;
    self.Invoke(new MethodInvoker(() => { result = fn(); }));
    return result;
}

// simplify usage of Invoke when not caring for return value
public static void BeginInvoke(this Control self, Action fn) => self.BeginInvoke(new MethodInvoker(() => fn()));
// many controls need to access properties from multiple threads. The task gets the value once
// fn has run on the UI thread.
public static Task<T> BeginInvoke<T>(this Control self, Func<T> fn) =>
    Task.Factory.FromAsync(self.BeginInvoke(fn), result => (T)self.EndInvoke(result));

/// <summary>
/// Controls that are disposed or have no handle are skipped, because Control.BeginInvoke needs a
/// window handle to post to.
/// </summary>
public static void BeginInvokeChecked(this Control self, Action fn)
{
    if (self.IsDisposed || !self.IsHandleCreated) return;
    // Called as a static method so it binds to the Action wrapper above rather than to a Control
    // instance method.
    BeginInvoke(self, fn);
}

// just simplifies adding a general-purpose event handler
public static EventHandler EventHandlerWrapper(Action handler) => (s, e) => handler();

// Supports nested scopes
public static void WithSuspendLayout(this Control self, Action callback)
{
    // The counter is keyed per control and per suspension type, so a layout scope and an update
    // scope on one control are counted apart.
    if (suspensionCounter.Increment(self, SuspensionCounter.ESuspensionType.Layout))
        self.SuspendLayout();
    // The finally block ensures the count is lowered and layout resumed even if callback throws;
    // otherwise the control would stay suspended and IsLayoutSuspended would keep reporting true.
    try
    {
        callback();
    }
    finally
    {
        // Passing true makes any layout queued during the suspension run at once.
        if (suspensionCounter.Decrement(self, SuspensionCounter.ESuspensionType.Layout))
            self.ResumeLayout(true);
    }
}

// Supports nested scopes
public static void WithSuspendUpdate(this Control self, Action callback)
{
    // Uses the WM_SETREDRAW-based SuspendUpdate below, not a built-in WinForms method.
    if (suspensionCounter.Increment(self, SuspensionCounter.ESuspensionType.Update))
        self.SuspendUpdate();
    try
    {
        callback();
    }
    finally
    {
        // ResumeUpdate also calls Refresh, so the control repaints here.
        if (suspensionCounter.Decrement(self, SuspensionCounter.ESuspensionType.Update))
            self.ResumeUpdate();
    }
}

// Supports nested scopes
public static async Task WithSuspendUpdateAsync(this Control self, Func<Task> callback)
{
    // The count stays raised across the await, so redraw is off for the whole awaited task, not
    // just its synchronous start.
    if (suspensionCounter.Increment(self, SuspensionCounter.ESuspensionType.Update))
        self.SuspendUpdate();
    try
    {
        await callback();
    }
    finally
    {
        if (suspensionCounter.Decrement(self, SuspensionCounter.ESuspensionType.Update))
            self.ResumeUpdate();
    }
}

// Supports nested scopes
public static async Task WithSuspendLayoutAsync(this Control self, Func<Task> callback)
{
    if (suspensionCounter.Increment(self, SuspensionCounter.ESuspensionType.Layout))
        self.SuspendLayout();
    try
    {
        await callback();
    }
    finally
    {
        // ResumeLayout() with no argument behaves as ResumeLayout(true), so the sync and async
        // versions resume in the same way.
        if (suspensionCounter.Decrement(self, SuspensionCounter.ESuspensionType.Layout))
            self.ResumeLayout();
    }
}

/// <summary>
/// Layout is the outer scope, so the update scope ends first and repaints via Refresh, and only
/// then does ResumeLayout run the pending layout.
/// </summary>
public static void WithSuspendLayoutAndUpdate(this Control self, Action callback) =>
    self.WithSuspendLayout(() => self.WithSuspendUpdate(callback));


/// <summary>
/// Same nesting as the sync version; both inner and outer scopes stay open until the callback's
/// task completes.
/// </summary>
public static async Task WithSuspendLayoutAndUpdateAsync(this Control self, Func<Task> callback) =>
    await self.WithSuspendLayoutAsync(() => self.WithSuspendUpdateAsync(callback));

/// <summary>
/// Only scopes opened through these helpers are counted; a direct SuspendLayout call on the control
/// is not seen here.
/// </summary>
public static bool IsLayoutSuspended(this Control self) =>
    !suspensionCounter.IsZeroOrMissing(self, SuspensionCounter.ESuspensionType.Layout);

/// <summary>
/// A single instance serves every control and thread in the process.
/// </summary>
private static readonly SuspensionCounter suspensionCounter = new SuspensionCounter();

// Microsoft no longer send the Wm_DoubleBuffer message so you have to use Win32 calls
// There are other supposed solutions but none worked with virtual lists.

private const int WM_SETREDRAW = 0x000B;

/// <summary>
/// WM_SETREDRAW with wParam 0 tells the window to stop redrawing. The message goes straight to the
/// default window procedure of the NativeWindow for the handle, so no WndProc overrides are
/// involved.
/// </summary>
public static void SuspendUpdate(this Control control)
{
    // Disposed controls are skipped so that no handle is requested for them.
    if (control.IsDisposed)
        return;

    var msg = Message.Create(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);
    var nativeWindow = NativeWindow.FromHandle(control.Handle);
    nativeWindow.DefWndProc(ref msg);
}

public static void ResumeUpdate(this Control control)
{
    // A wParam of 1 turns redrawing back on.
    var wparam = new IntPtr(1);

    if (control.IsDisposed)
        return;

    var msg = Message.Create(control.Handle, WM_SETREDRAW, wparam, IntPtr.Zero);
    var nativeWindow = NativeWindow.FromHandle(control.Handle);
    nativeWindow.DefWndProc(ref msg);
    // Changes made while redraw was off were never painted, so the control is invalidated and
    // repainted straight away.
    control.Refresh();
}
#endregion

#region Geometry
// Forms/GDI classes are mutable, and this is just dangerous, because some are value types

/// <summary>
///     Compute the position of the centre of a rectangle.
/// </summary>
/// <param name="self"></param>
/// <returns></returns>
public static Point Centre(this Rectangle self) =>
    new Point(self.X + self.Width / 2, self.Y + self.Height / 2);

/// <summary>
///     Convert a point to a rectangle.
/// </summary>
/// <param name="self">Point to set as a corner of the rectangle</param>
/// <param name="width">Width of the rectangle in pixels</param>
/// <param name="height">Height of the rectangle in pixels</param>
/// <param name="anchor">Anchor is the point on the subject rectangle that will end up on specified point</param>
/// <returns></returns>
public static Rectangle toRect(this Point self, int width, int height, ERectangleCorner anchor) =>
    self.toRect(new Size(width, height), anchor);

/// <summary>
/// The anchor corner of the new rectangle lands on the point. For example, point (100,50) with size
/// 20x10 and BottomRight gives a rectangle at (80,40).
/// </summary>
public static Rectangle toRect(this Point self, Size size, ERectangleCorner anchor) => anchor switch {
    ERectangleCorner.TopLeft => new Rectangle(self, size),
    ERectangleCorner.TopRight => new Rectangle(self.Adjust(-size.Width, 0), size),
    ERectangleCorner.BottomLeft => new Rectangle(self.Adjust(0, -size.Height), size),
    ERectangleCorner.BottomRight => new Rectangle(self.Adjust(-size.Width, -size.Height), size),
    _ => throw new CaseElseException()
};

/// <summary>
/// Centres the rectangle on the point, with integer halves. For example, point (10,10) with size
/// 5x4 gives X 8 and Y 8.
/// </summary>
public static Rectangle toRect(this Point self, Size sz) => new Rectangle(self.X - sz.Width / 2, self.Y - sz.Height / 2, sz.Width, sz.Height);

/// <summary>
/// Same centring as the Size overload; an odd width leaves the extra pixel on the right.
/// </summary>
public static Rectangle toRect(this Point self, int w, int h) => new Rectangle(self.X - w / 2, self.Y - h / 2, w, h);

/// <summary>
/// Because this is a ref extension, it must be called on a local or a field; a property value
/// cannot be passed by ref.
/// </summary>
public static void Offset(this ref Rectangle self, int xDelta, int yDelta) =>
    self = new Rectangle(self.X + xDelta, self.Y + yDelta, self.Width, self.Height);

/// <summary>
/// Each side moves outward by its own amount, so the width grows by left+right and the height by
/// top+bottom.
/// </summary>
public static Rectangle Inflate(this Rectangle self, int left, int top, int right, int bottom) =>
    new Rectangle(self.X - left, self.Y - top, self.Width + left + right, self.Height + top + bottom);

public static Rectangle Inflate(this Rectangle self, int amount) =>
    new Rectangle(self.X - amount, self.Y - amount, self.Width + amount * 2, self.Height + amount * 2);

public static Rectangle Inflate(this Rectangle self, Padding padding) =>
    new Rectangle(self.X - padding.Left, self.Y - padding.Top, self.Width + padding.Horizontal, self.Height + padding.Vertical);

// Inflate with l,t,r,b named arguments could be used, but probably not as nice to call
public static Rectangle Deflate(this Rectangle self, int amount) =>
    new Rectangle(self.X + amount, self.Y + amount, self.Width - amount * 2, self.Height - amount * 2);

/// <summary>
/// A call with two arguments binds to the (xamount, yamount) overload below, because that overload
/// omits no optional parameters; use named arguments to trim only the left and top.
/// </summary>
public static Rectangle Deflate(this Rectangle self, int left = 0, int top = 0, int right = 0, int bottom = 0) =>
    new Rectangle(self.X + left, self.Y + top, self.Width - left - right, self.Height - top - bottom);

/// <summary>
/// The amounts are totals split across both sides. For example, width 100 with xamount 10 gives X+5
/// and width 90. With xamount 7, X moves by 3 but the width drops by 7.
/// </summary>
public static Rectangle Deflate(this Rectangle self, int xamount, int yamount) =>
    new Rectangle(self.X + xamount / 2, self.Y + yamount / 2, self.Width - xamount, self.Height - yamount);

public static Rectangle Deflate(this Rectangle self, Padding padding) =>
    new Rectangle(self.X + padding.Left, self.Y + padding.Top, self.Width - padding.Horizontal, self.Height - padding.Vertical);

/// <summary>
/// Only the right and bottom edges move in; the origin stays put.
/// </summary>
public static Rectangle Truncate(this Rectangle self, int amount) =>
    new Rectangle(self.X, self.Y, self.Width - amount, self.Height - amount);

/// <summary>
/// Rectangle.Right and Bottom equal X+Width and Y+Height, so the right and bottom corners lie one
/// pixel past the last covered pixel.
/// </summary>
public static Point Corner(this Rectangle self, ERectangleCorner anchor) => anchor switch {
    ERectangleCorner.TopLeft => new Point(self.Left, self.Top),
    ERectangleCorner.TopRight => new Point(self.Right, self.Top),
    ERectangleCorner.BottomLeft => new Point(self.Left, self.Bottom),
    ERectangleCorner.BottomRight => new Point(self.Right, self.Bottom),
    _ => throw new CaseElseException()
};

/// <summary>
/// Each Edge gets the midpoint of that side and the side's length. For example, Left of (0,0,40,20)
/// gives (0,10,20). Right uses Bottom-Height/2, so for Y 0 and height 21 it gives 11 where Left
/// gives 10.
/// </summary>
public static Edge Edge(this Rectangle self, Edge.ERectangleEdge anchor) => anchor switch {
    GUICore.Edge.ERectangleEdge.Left => new Edge(self.Left, self.Top + self.Height / 2, self.Height),
    GUICore.Edge.ERectangleEdge.Top => new Edge(self.Left + self.Width / 2, self.Top, self.Width),
    GUICore.Edge.ERectangleEdge.Right => new Edge(self.Right, self.Bottom - self.Height / 2, self.Height),
    GUICore.Edge.ERectangleEdge.Bottom => new Edge(self.Left + self.Width / 2, self.Bottom, self.Width),
    _ => throw new CaseElseException()
};

/// <summary>
/// Adds the given amounts to each side of the existing padding.
/// </summary>
public static Padding Inflate(this Padding self, int left, int top, int right, int bottom) =>
    new Padding(self.Left + left, self.Top + top, self.Right + right, self.Bottom + bottom);

public static Size Subtract(this Point self, Point other) => new Size(self.X - other.X, self.Y - other.Y);

public static Size Inflate(this Size self, Padding padding) => new Size(self.Width + padding.Horizontal, self.Height + padding.Vertical);

public static Size Deflate(this Size self, Padding padding) => new Size(self.Width - padding.Horizontal, self.Height - padding.Vertical);

public static Size Deflate(this Size self, int xamount, int yamount) => new Size(self.Width - xamount, self.Height - yamount);

public static Size Deflate(this Size self, int amount) => new Size(self.Width - amount, self.Height - amount);

public static Size Inflate(this Size self, int width = 0, int height = 0) => new Size(self.Width + width, self.Height + height);

public static Rectangle WithOffset(this Rectangle self, int xoffset, int yoffset) =>
    new Rectangle(self.X + xoffset, self.Y + yoffset, self.Width, self.Height);

/// <summary>
/// Cuts a strip from one side: it returns the strip and shrinks the caller's rectangle on that same
/// side.
/// </summary>
public static Rectangle Slice(this ref Rectangle self, Edge.ERectangleEdge edge, int size)
{
    // The strip must be computed before self is deflated, since it is built from the original
    // side.
    Rectangle area = self.Edge(edge).toRect(size, edge);
    // An unknown edge never gets here, because Edge() above throws CaseElseException first.
    switch (edge) {
    case GUICore.Edge.ERectangleEdge.Left:
        self = self.Deflate(size, 0, 0, 0);
        break;
    case GUICore.Edge.ERectangleEdge.Top:
        self = self.Deflate(0, size, 0, 0);
        break;
    case GUICore.Edge.ERectangleEdge.Right:
        // Three arguments bind to left, top and right, so only the right side is trimmed.
        self = self.Deflate(0, 0, size);
        break;
    case GUICore.Edge.ERectangleEdge.Bottom:
        self = self.Deflate(0, 0, 0, size);
        break;
    }
    return area;
}

public static Edge.ERectangleEdge Invert(this Edge.ERectangleEdge self) => self switch {
    GUICore.Edge.ERectangleEdge.Left => GUICore.Edge.ERectangleEdge.Right,
    GUICore.Edge.ERectangleEdge.Top => GUICore.Edge.ERectangleEdge.Bottom,
    GUICore.Edge.ERectangleEdge.Right => GUICore.Edge.ERectangleEdge.Left,
    GUICore.Edge.ERectangleEdge.Bottom => GUICore.Edge.ERectangleEdge.Top,
    _ => throw new CaseElseException()
};

// Constrains rect to 'other'
public static Size ConstrainTo(this Size self, Size other) => new Size(Math.Min(self.Width, other.Width), Math.Min(self.Height, other.Height));

// Constrains rect to 'other'
public static Rectangle ConstrainTo(this Rectangle self, Rectangle other)
{
    // self is a copy of the caller's struct, so these assignments only shape the returned value.
    // The size is clamped first so that the position clamp uses the final width and height.
    self.Size = new Size(Math.Min(self.Width, other.Width), Math.Min(self.Height, other.Height));
    // Clamps X between other.X and other.Right-Width+1. For example, other (0,0,100,100) and self
    // X 90 with width 30 give X 71.
    self.X = Math.Min(Math.Max(self.X, other.X), other.Right - self.Width + 1);
    self.Y = Math.Min(Math.Max(self.Y, other.Y), other.Bottom - self.Height + 1);
    return self;
}

public static Rectangle Adjust(this Rectangle self, int x, int y) => new Rectangle(self.X + x, self.Y + y, self.Width, self.Height);

public static RectangleF Adjust(this RectangleF self, float x, float y) => new RectangleF(self.X + x, self.Y + y, self.Width, self.Height);

/// <summary>
/// Each amount applies to both opposite sides. For example, a 10x10 rectangle with 2 and 3 becomes
/// 14x16, moved by (-2,-3).
/// </summary>
public static Rectangle Inflate2(this Rectangle self, int horizamount, int vertamount) =>
    new Rectangle(self.X - horizamount, self.Y - vertamount, self.Width + horizamount * 2, self.Height + vertamount * 2);

public static RectangleF Inflate2(this RectangleF self, float horizamount, float vertamount) =>
    new RectangleF(self.X - horizamount, self.Y - vertamount, self.Width + horizamount * 2, self.Height + vertamount * 2);

/// <summary>
/// Uses Centre's truncated X, so odd widths round toward the left.
/// </summary>
public static Point TopMiddle(this Rectangle self) => new Point(self.Centre().X, self.Top);
public static Point BottomMiddle(this Rectangle self) => new Point(self.Centre().X, self.Bottom);
public static Point MiddleRight(this Rectangle self) => new Point(self.Right, self.Centre().Y);

public static Point Adjust(this Point self, int offsetx, int offsety) => new Point(self.X + offsetx, self.Y + offsety);

public static Point Adjust(this Point self, Size offset) => new Point(self.X + offset.Width, self.Y + offset.Height);

public static Rectangle WithWidth(this Rectangle self, int width) => new Rectangle(self.X, self.Y, width, self.Height);

public static Rectangle WithHeight(this Rectangle self, int height) => new Rectangle(self.X, self.Y, self.Width, height);

/// <summary>
/// Keeps the bottom edge fixed. For example, (0,0,50,40) with height 10 gives Y 30.
/// </summary>
public static Rectangle WithReverseHeight(this Rectangle self, int height) => new Rectangle(self.X, self.Bottom - height, self.Width, height);

// calculates the escapeemnt (if any) required for rectangle 'subjectRect' to fit in to bounding rectangle 'boundingRect'
public static Size CalcEscapement(this Rectangle boundingRect, Rectangle subjectRect) => new Size(
    subjectRect.X < boundingRect.X ? boundingRect.X - subjectRect.X : subjectRect.Right > boundingRect.Right ? boundingRect.Right - subjectRect.Right : 0,
    subjectRect.Y < boundingRect.Y ? boundingRect.Y - subjectRect.Y : subjectRect.Bottom > boundingRect.Bottom ? boundingRect.Bottom - subjectRect.Bottom : 0
);

// Returns a padding structure representing the magnitude of the differences between all four edges of two rectangles
public static Padding Minus(this Rectangle self, Rectangle other) => new Padding(Math.Abs(self.X - other.X), Math.Abs(self.Y - other.Y),
                                                                                 Math.Abs(self.Right - other.Right),
                                                                                 Math.Abs(self.Bottom - other.Bottom));

/// <summary>
/// The casts truncate toward zero. For example, Left 5 with factor 1.5 gives 7.
/// </summary>
public static Padding Scale(this Padding self, float factor) => new Padding
(
    (int)(self.Left * factor),
    (int)(self.Top * factor),
    (int)(self.Right * factor),
    (int)(self.Bottom * factor)
);

#endregion

#region Control hierarchy
// Returns every descendant control, optionally preceded by the control itself
public static IEnumerable<Control> AllChildControls(this Control self, bool includeSelf = false)
{
    // Returns a filled list rather than a lazy sequence, so later changes to the control tree do
    // not affect it.
    var controls = new List<Control>();
    if (includeSelf) {
        controls.Add(self);
    }
    // Recurses with includeSelf true, so each child comes before its own descendants (depth-first
    // pre-order).
    controls.AddRange(self.Controls.OfType<Control>().SelectMany(c => c.AllChildControls(true)));
    return controls;
}
#endregion

#region Events
// wraps the invocation of events to ensure the correct thread is used
public static void InvokeEvent(this Control self, [NotNull] EventHandler ev) => self.Invoke(() => ev.Raise(self));

/// <summary>
/// Invoke is synchronous, so handlers run on the UI thread and have finished when this returns.
/// </summary>
public static void InvokeEvent<T>(this Control self, [NotNull] EventHandler<T> ev, T args) where T : EventArgs =>
    self.Invoke(() => ev.Raise(self, args));
#endregion

#region Collections
// Returns the index of the first detected match of 'value'
public static int? IndexOf<T>(this IEnumerable<T> self, T value) => self.Indexed().Where(i => i.Item1.Equals(value))
                                                                        .Select(i => i.Item2).FirstOrNULL();

// Runs 'action' on each item as it is enumerated, passing the item on unchanged
public static IEnumerable<T> Tap<T>(IEnumerable<T> self, Action<T> action)
{
    // Has no this modifier, so it is called as Extensions.Tap. The action runs as each item is
    // pulled, just before it is yielded, and runs again on every re-enumeration.
    foreach (var item in self) {
        action(item);
        yield return item;
    }
}
#endregion

#region Imaging
public static void DrawImageTranslucent(this Graphics self, Image image, Rectangle bounds, float opacity)
{
    // Matrix33 scales alpha, so an opacity of 0.5 halves every pixel's alpha.
    var cm = new ColorMatrix { Matrix33 = opacity };
    var ia = new ImageAttributes();
    ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
    // The whole source image is scaled into bounds.
    self.DrawImage(image, bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, ia);
}

/// <summary>
/// The image keeps its own size and is centred on location through toRect(Size).
/// </summary>
public static void DrawImageCentred(this Graphics self, Image image, Point location, float opacity = 1.0f) =>
    self.DrawImageTranslucent(image, location.toRect(image.Size), opacity);

#endregion

#region Controls
/// <summary>
/// Each direction uses the client corner that lines the menu up with the parent. For example,
/// AboveLeft opens up and to the left from the top-right corner, so the menu's right side meets the
/// parent's right side.
/// </summary>
public static void Show(this ContextMenuStrip self, Control parent, ToolStripDropDownDirection direction)
{
    // Such hackery
    switch (direction) {
    case ToolStripDropDownDirection.AboveLeft:
        self.Show(parent, parent.ClientRectangle.Corner(Extensions.ERectangleCorner.TopRight), direction);
        break;
    case ToolStripDropDownDirection.AboveRight:
        self.Show(parent, parent.ClientRectangle.Corner(Extensions.ERectangleCorner.TopLeft), direction);
        break;
    case ToolStripDropDownDirection.BelowLeft:
        self.Show(parent, parent.ClientRectangle.Corner(Extensions.ERectangleCorner.BottomRight), direction);
        break;
    // Default is treated the same as BelowRight.
    case ToolStripDropDownDirection.Default:
    case ToolStripDropDownDirection.BelowRight:
        self.Show(parent, parent.ClientRectangle.Corner(Extensions.ERectangleCorner.BottomLeft), direction);
        break;
    case ToolStripDropDownDirection.Left:
        self.Show(parent, parent.ClientRectangle.Corner(Extensions.ERectangleCorner.TopLeft), direction);
        break;
    case ToolStripDropDownDirection.Right:
        self.Show(parent, parent.ClientRectangle.Corner(Extensions.ERectangleCorner.TopRight), direction);
        break;
    }
}
#endregion

#region Misc
/// <summary>
/// Tries the locale string for a positive id, then the attribute's default string, then the enum
/// member name.
/// </summary>
public static string GetLocalised<T>(this T self) where T : Enum
{
    var (name, attr) = self.GetNameAndAttr<LocalisedAttribute>();
    // Property patterns never match null, so a member with no LocalisedAttribute falls through to
    // its name.
    return attr switch {
        {id:>0} when GUIApp.Locale.GetString(attr.id) is {} localeStr => localeStr,
        {defaultstring:{} defaultStr} => defaultStr,
        _ => name,
    };
}

/// <summary>Wait for the given Process to exit asynchronously.</summary>
/// <param name="process">The Process to wait for.</param>
/// <param name="cancellationToken">The CancellationToken token to use to cancel the wait operation.</param>
/// <returns>A Task that represents the asynchronous wait operation.</returns>
public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = new CancellationToken()) {
  // TrySet calls are used because Exited, the HasExited check and cancellation may each try to
  // complete the task; only the first one takes effect.
  var tcs = new TaskCompletionSource<object>();
  process.Exited += (sender, args) => tcs.TrySetResult(null);
  // Without EnableRaisingEvents the Exited event never fires. A process that exited before
  // the handler was attached settles the task here.
  process.EnableRaisingEvents = true;
  // This check runs after the handler is attached and events are enabled, so an exit before that
  // point still completes the task and no exit is missed.
  if (process.HasExited) tcs.TrySetResult(null);
  // The default token can never be cancelled, so no registration is needed for it.
  if (cancellationToken != default(CancellationToken))
  {
    cancellationToken.Register(() => tcs.TrySetCanceled());
  }
  return tcs.Task;
}

/// <summary>
/// Values for which splitSelector is true act as separators and are not emitted. For example,
/// 1,2,sep,3 then completion gives [1,2] and then [3].
/// </summary>
public static IObservable<IEnumerable<T>> Split<T>(this IObservable<T> source, Func<T, bool> splitSelector) {
  return Observable.Create<IEnumerable<T>>(o => {
    // Each subscriber gets its own group list, created inside Create.
    var group = new List<T>();
    return source.Subscribe(
        v =>
        {
          if (splitSelector(v)) {
            // The current group is emitted on every separator, so two separators in a row produce
            // an empty group.
            o.OnNext(group);
            group = new List<T>();
          }
          else {
            group.Add(v);
          }
        },
        e => o.OnError(e),
        () => {
          // At completion, a trailing group is emitted only if it holds items.
          if (group.IsNotEmpty()) {
            o.OnNext(group);
          }
          o.OnCompleted();
        }
      );
  });
}

/// <summary>
/// Treats both a null reference and a NullTool instance as having no tool.
/// </summary>
public static bool IsNull(this ITool self) => self is null or NullTool;

/// <summary>
/// Returns the first tool the descriptor matches, or null when none does.
/// </summary>
public static ITool FindByDescriptor(this IEnumerable<ITool> self, IToolDescriptor descriptor) => self.Where(t => descriptor.Match(t))
                                                                                                      .FirstOrDefault();

/// <summary>
/// Walks up the Parent chain and returns the nearest ancestor of type T, or null at the top; the
/// control itself is never tested.
/// </summary>
public static T ParentOfType<T>(this Control self) where T : class {
  if(self.Parent is not null) {
    return self.Parent as T ?? self.Parent.ParentOfType<T>();
  }
  return null;
}

public static IDisposable Subscribe(this IObservable<Unit> o, Action a) => o.Subscribe(u => a());
/// <summary>
/// The Task returned by a is not awaited, so each value starts a new call without waiting for the
/// previous one to finish.
/// </summary>
public static IDisposable SubscribeAsync(this IObservable<Unit> o, Func<Task> a) => o.Subscribe(u => a());

/// <summary>
/// SynchronizationContext.Current is read when this is called, not when values arrive, so call it
/// on the thread that should receive them.
/// </summary>
public static IObservable<T> ObserveOnCurrent<T>(this IObservable<T> self) => self.ObserveOn(SynchronizationContext.Current);

#endregion

#region Extension deconstruction

/// <summary>
/// Allows var (x, y) = point; the Size and Rectangle versions below work the same way.
/// </summary>
public static void Deconstruct(this Point self, out int x, out int y) {
    x = self.X;
    y = self.Y;
}

public static void Deconstruct(this Size self, out int width, out int height) {
    width = self.Width;
    height = self.Height;
}

public static void Deconstruct(this Rectangle self, out int x, out int y, out int width, out int height) {
    x = self.X;
    y = self.Y;
    width = self.Width;
    height = self.Height;
}

// Is selected control the root control being designed in the Visual Editor?
public static bool IsDesignMode(this Control self) => self.Site?.DesignMode ?? false;
/// <summary>
/// Negative odd numbers give a remainder of -1, so they are still reported as not even.
/// </summary>
public static bool IsEven(this int self) => self % 2 == 0;

// Returns all types that implement the specified interface type in the given assembly
public static IEnumerable<Type> GetImplementersOf<TInterface>(this Assembly self) =>
    self.GetTypes()
        .Where(t => !t.IsAbstract && !t.IsInterface && !t.IsGenericType && t.GetInterfaces().Contains(typeof(TInterface)));

// Returns all types that implement the specified interface type in every loaded assembly
public static IEnumerable<Type> GetAllImplementersOf<TInterface>() =>
    AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetImplementersOf<TInterface>());

/// <summary>
/// Duplicates are dropped by the set; values goes through OrEmpty before it is enumerated.
/// </summary>
public static void AddRange<T>(this HashSet<T> self, IEnumerable<T> values) {
    foreach (var v in values.OrEmpty()) {
        self.Add(v);
    }
}
#endregion

/// <summary>
/// The difference between the outer size and the client size, which is the non-client area.
/// </summary>
public static Size BorderSize(this Control self) => self.Size - self.ClientSize;

public static void SetInnerSize(this Control self, int width, int height, bool includePadding) => self.SetInnerSize(new Size(width, height), includePadding);

public static void SetInnerSize(this Control self, Size size, bool includePadding) {
    // size is the wanted client area; the border is added so the client area ends up at that size,
    // and padding is added too when includePadding is set.
    var newSize = size + self.BorderSize();
    if(includePadding) {
        newSize = newSize.Inflate(self.Padding);
    }
    self.Size = newSize;
}

#region Rectangle Merging
/// <summary>
/// A null params array returns self unchanged.
/// </summary>
public static Rectangle Union(this Rectangle self, params Rectangle[] others) {
    if(others == null) {
        return self;
    }

    // Others with no area are skipped, but self is always kept. For example, self (0,0,0,0) with
    // (10,10,5,5) gives (0,0,15,15).
    foreach (var other in others.Where(o => o.IsValid())) {
        self = Rectangle.Union(self, other);
    }

    return self;
}

/// <summary>
/// True only when both width and height are positive.
/// </summary>
public static bool IsValid(this Rectangle self) => self.Width > 0 && self.Height > 0;
#endregion
}
}
