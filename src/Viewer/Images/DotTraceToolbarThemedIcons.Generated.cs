/*
 * Registers a fixed set of toolbar icons, each a sealed nested class of one container, marked with
 * CompiledIconCs and derived from CompiledIconCsClass. Every icon class exposes a static Id built
 * from its own type. It also overrides GetThemeImages to return a single theme entry named Default
 * that points at its Load_Default method. Load_Default passes an inline SVG document to
 * TiImageConverter.FromTiSvg and returns the TiImage it produces; the SVG's one image element
 * carries a base64 BMP data URI. The icon classes share no state, and within this code an image is
 * built only when the Default loader delegate is invoked.
 */
using JetBrains.Application.Icons.CompiledIconsCs;
using JetBrains.Application.UI.Icons.Images;
using JetBrains.UI.Icons;

namespace JetBrains.dotTrace.Src.Viewer.Images
{
  /// <summary>
  /// Holds no members of its own and only groups the icon classes, so each icon is named as
  /// DotTraceToolbarThemedIcons.X, the same qualified form every nested Id initializer passes to
  /// typeof.
  /// </summary>
  public sealed class DotTraceToolbarThemedIcons
  {
    /// <summary>
    /// The attribute and the CompiledIconCsClass base are what mark this class as an icon; its
    /// members have the same shape in every icon class below, and only the SVG text differs between
    /// them.
    /// </summary>
    [CompiledIconCs]
    public sealed class CompareSnapshots : CompiledIconCsClass
    {
      /// <summary>
      /// Each call hands the whole string to FromTiSvg again and returns the result directly;
      /// nothing here keeps the TiImage, so repeated calls convert the string again.
      /// </summary>
      public TiImage Load_Default()
      {
        // The verbatim string needs no escape sequences because the SVG quotes every attribute
        // with single quotes. The root element, its viewBox and the image element all declare 16
        // by 16 units, so the bitmap fills the icon exactly. When editing the data URI, keep it
        // valid base64 of a complete BMP, or the image element no longer carries a usable bitmap.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='16' height='16' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk02BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAAAAADDDgAAww4AAAAAAAAAAAAA////AP///wD///8A////AP///wBgQy+eYEMvzGBDL8xgQy/MYEMvzNjOxf9gQy/MYEMvzGBDL8xgQy/MYEMvzP///wD///8A////AP///wD///8AYEMvmv714v/+9eH//vTf///89/8AP4///vnt//7z2//+89r//vPa/2BDL8xgQy+eYEMvzGBDL8xgQy/MYEMvzGBDL+qAZ1T/gGVO/9rQxv8AP4//AEuu//703f/+9Nv//vPa//757P9gQy/MYEMvmv714v/+9eH//vTf//703v/+9Nz//vPc///89v8AP4//AFHt/wBLrv8AP4//AD+P/wA/j/9bf6r/sJyL/2BDL5b+9+b//u3K//7sx//+7MT//uvB///67v8AP4//M2H//wBR7f8AUe3/AFHt/wBR7f8AUe3/AD+P/7Cci/9gQy+V/vfn//7uzv+fh23/IpvD/6GIbf+2nn//9vDk/wA/j/8zYf//AEuu/wA/j/8AP4//AD+P/0RxqP+wnIv/YEMvlv736f/+8NH//u/P//7uy//+7Mj//uzF//7rwv//+u7/AD+P/wBLrv/+9uT//vbi//714P/++e7/YEMvzGBDL5f++Ov//vHV/5+IcP8im8P/oYlv/7aggv/bx6X/4Mum///89v8AP4//5NjH/9/Mrf/gzKv//vXg/2BDL8xgQy+V/vnt//7y2P/+8dX//vDS//7vz//+7sz//u3J//7sxf/+9N//2tDH//736P/+79D//u7N//714v9gQy/MYEMvk/757v/+89z/n4lz/yKbw/+mkHj/y7ec/9/Mrf/gzKv//vrv/wB4Dv/07+j/38+z//7v0P/+9uT/YEMvzGBDL47++fD//vPe//7z2//+8tn//vHW//736P/+9+b//vbl//768P8AmRL/AHgO///89f/+8NP//vbl/2BDL8xgQy+M/vrx/5+Kdv8im8P/oIp1/9DDtP9Mk0b/AHgO/wB4Dv8AeA7/AJkS/wDcL/8AeA7///z2//736f9gQy/MYEMvi/768v/+9uT//vXh//703//++e3/AHgO/yn8bv8A3C//ANwv/wDcL/8A3C//ANwv/wB4Dv///fr/YEMvzGBDL4z++vL/n4t4/yKbw/+gi3j/0MS2/zmNOf8AeA7/AHgO/wB4Dv8AmRL/Kfxu/wB4Dv/h2tP/YEMvmmBDL55gQy+O/vry//768v/++vL//vry//768f/+/Pf//vz3//789v/++/X/AJkS/wB4Dv////8A////AP///wD///8AYEMvsmBDL5pgQy+QYEMvjmBDL5RgQy+YYEMvmmBDL5pgQy+aw7Sn/wB4Dv////8A////AP///wD///8A////AA=='/></svg>");
      }

      /// <summary>
      /// Set once, when the class's static fields are initialized, from typeof this nested class;
      /// moving or renaming the class changes the type the id is built from.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.CompareSnapshots));
      /// <summary>
      /// Reports the theme variants this icon offers; every icon in this container offers exactly
      /// one.
      /// </summary>
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// Load_Default is passed as a method group, so the array holds a delegate and no
				// SVG is converted while the array is built; the image is produced only when that
				// delegate runs. Default is the only theme name in the array, so a lookup by any
				// other name finds no entry here.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }

    /// <summary>
    /// Same layout as CompareSnapshots: attribute, CompiledIconCsClass base, one loader, a static
    /// Id and a single-entry theme list.
    /// </summary>
    [CompiledIconCs]
    public sealed class FontDialogHS : CompiledIconCsClass
    {
      public TiImage Load_Default()
      {
        // Unlike the 16-unit icons, this SVG declares width, height and viewBox as
        // 16.002233181116267 each. The image element repeats that size, so the bitmap still covers
        // the whole viewBox exactly.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='16.002233181116267' height='16.002233181116267' viewBox='0,0,16.002233181116267,16.002233181116267' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='16.002233181116267' height='16.002233181116267' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk02BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAAAAADDDgAAww4AAAAAAAAAAAAA////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8Ai04vFXxFKSppOiIqYDQfKv///wD///8A////AHA8IhVgNB0qUSsZKk0pFypSLBkqYDMdC////wD///8A////AJZXOBqSUjK3fEUp9XVUQOn///8A////AP///wB0PiNYYjYf/3A8I/9wPST/Zzgh8GY2IAv///8A////AP///wD///8AmFw+C5ZUM/R4QykV////AP///wD///8A////AHhBJ5RqOiH/aDgg7f///wD///8A////AP///wD///8A////AP///wCbXD2xllY2vnI/JzRtPCQ6eEIpOoFGKSqARSn/cDwk/2w7IrH///8A////AP///wD///8A////AP///wD///8AnV5AI5pbOv+PUDHQh0su1Y5PMNWNTi70hUks/2w7Iv1qOiEk////AP///wD///8A////AP///wD///8A////AP///wChYUHVm1o5Kv///wD///8Ak1Uz6olMLv+FSS26////AP///wD///8A////AP///wD///8A////AP///wD///8ApWZFYaFdPsj///8Amlc1RpVVNP+JTC7+iEwuRP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wCmYkH0oV06FZZWNsuOTzL/i04w2P///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8AqmhGm6djQZuhXDj/j1Az/45QM0////8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AK9vThWsbU3/rmxN/51ePe3///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8AvoVo/7FxUf/WoYZU////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////ALNzVUaycVC/////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AA=='/></svg>");
      }

      /// <summary>
      /// Built from typeof FontDialogHS, so this value belongs to this nested class and to no other
      /// icon.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.FontDialogHS));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// The single Default entry holds a delegate to Load_Default above, not an image
				// that has already been converted.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }

    /// <summary>
    /// Follows the same pattern; only the embedded SVG and its declared size set it apart from the
    /// other icons.
    /// </summary>
    [CompiledIconCs]
    public sealed class HomeHS : CompiledIconCsClass
    {
      public TiImage Load_Default()
      {
        // This icon is not square. The SVG declares 12.998375062626719 wide by 11.998500057809279
        // high, and the image element uses the same figures. Callers therefore receive a
        // non-square image from this loader, unlike the 16 by 16 icons around it.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='12.998375062626719' height='11.998500057809279' viewBox='0,0,12.998375062626719,11.998500057809279' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='12.998375062626719' height='11.998500057809279' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk2mAgAAAAAAADYAAAAoAAAADQAAAAwAAAABACAAAAAAAAAAAADEDgAAxA4AAAAAAAAAAAAA///////////VopD/1aKQ/9WikP/VopD/1aKQ/9WikP/VopD/1aKQ/9WikP//////////////////////1aKQ/5lfTP+ZX0z/mV9M/5lfTP+ZX0z/mV9M/5lfTP/VopD//////////////////////9WikP+dZFD/1aKQ/9WikP/VopD/1aKQ/9WikP+dZFD/1aKQ///////////////////////VopD/oWhU/9WikP+haFT/oWhU/6FoVP/VopD/oWhU/9WikP//////////////////////1aKQ/6ZsWP/VopD/pmxY/6ZsWP+mbFj/1aKQ/6ZsWP/VopD////////////VopD/1aKQ/9WikP+qcF3/1aKQ/9WikP/VopD/1aKQ/9WikP+qcF3/1aKQ/9WikP/VopD/1aKQ/691Yf+vdWH/r3Vh/691Yf+vdWH/r3Vh/691Yf+vdWH/r3Vh/691Yf+vdWH/1aKQ///////VopD/s3pl/7N6Zf+zemX/s3pl/7N6Zf+zemX/s3pl/7N6Zf+zemX/1aKQ/////////////////9WikP+4fWr/uH1q/7h9av+4fWr/uH1q/7h9av+4fWr/1aKQ////////////////////////////1aKQ/7yCbf+8gm3/vIJt/7yCbf+8gm3/1aKQ///////////////////////////////////////VopD/wIZy/8CGcv/AhnL/1aKQ/////////////////////////////////////////////////9WikP/VopD/1aKQ////////////////////////////'/></svg>");
      }

      /// <summary>
      /// Derived from typeof HomeHS; each icon class computes its own Id independently, so adding
      /// or removing one leaves the others unchanged.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.HomeHS));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// Only a Default theme is listed, so themed lookups for this icon resolve to that
				// one loader.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }

    /// <summary>
    /// Another single-theme icon in the same shape as the rest.
    /// </summary>
    [CompiledIconCs]
    public sealed class OpenFunctionInNewTab : CompiledIconCsClass
    {
      public TiImage Load_Default()
      {
        // A 16 by 16 SVG whose one image element spans the whole viewBox. The pixels come from the
        // embedded BMP, not from vector paths, so they are not redrawn at sizes other than the
        // declared one.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='16' height='16' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk02BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAAAAADDDgAAww4AAAAAAAAAAAAAYEMvnmBDL8xgQy/MYEMvzGBDL8xhRDHMZ0s4zmhNO85rUT7PcFVE0GVINc1gQy/M////AP///wD///8A////AGBDL5r+9eL//vXh//703//+9eD//vfl//757f//+vD///vy///68P/+9uT/alA9z////wD///8A////AP///wBgQy+X+/Lg/vvpxf776sb+/fLb/uzi2f+rioX/j11X/41XUf+JV0//lmtf/66Ti/D///8A////AP///wD///8AYEMvlv735//+7s7//vLY/+nd1/+UZ2L/g01G/4pSTP+MU07/xJuX/8x4cv+ZUEb/l1lQwv///wD///8A////AGBDL5X+9+n//vDT//725P+vmZn/nHJt/9XGwP/d0cf/1MK1/45hV//Zk4//14iB/5tPRv+pf3iA////AP///wBgQy+W/vns//7y1//+893/0Obq///57f/+9uX///rx///46f/w4tj/kEo+/+emnv/DV0//mHJn/////wD///8AYEMvl/757//+89z/QabI/56IdP+eiHP/s6CL/+jf0v/07+j///vz/5BbT//vsaj/4X9y/5BbT/////8A////AGBDL5X++vH//vTg/3u9zf/+89v//vLZ//7y2P/+9uT/knVr/49WSf+6YmD/9b2y//Gcjf+6Wlr/j1hN/5NlWf9gQy+T/vry/zyjxv+Ufmr/lX5q/5uFcf/EsZz/18iz/8GXi/+iVlL/+ce7//vQxf/70MX/+su+/6haU/+aWlGgYEMvjvv27v54vdD//vbl//724//+9eD//vTe//7z3P/+89z/n2hd/8dxa//+2s3//tbI/86Adv+VWE/Z////AGBDL4z++vL//vry//768v/++vL//vrx//768P/++e///vnu//778/+SVk7/7a6l//O0pf+NUEf6////AP///wBgQy+yYEMvmmBDL5BgQy+OYEMvlGBDL5hgQy+aYEMvmmJFM5uQfG6un2ph9qtaWf+wW1f/l1lQwf///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wCXWVDBlllQy////wD///8A////AGBDL8xgQy/MYEMvzGBDL8xgQy/MYEMvzGBDL8xgQy/MYEMvZmBDL2ZgQy9mYEMvZmBDL2ZgQy9mYEMvZmBDL8z///8A////AP///wD///8A////AP///wD///8AYEMvzGBDL2ZgQy9mYEMvZmBDL2ZgQy9mYEMvZmBDL2ZgQy/M////AP///wD///8A////AP///wD///8A////AGBDL8xgQy/MYEMvzGBDL8xgQy/MYEMvzGBDL8xgQy/MYEMvzA=='/></svg>");
      }

      /// <summary>
      /// Initialized from typeof OpenFunctionInNewTab once per application domain, the first time
      /// the class's static fields are touched.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.OpenFunctionInNewTab));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// Built fresh on every call; only the Default entry, pointing at Load_Default, is
				// returned.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }

    /// <summary>
    /// Shares the layout of the other icons: one loader, one Id, one theme.
    /// </summary>
    [CompiledIconCs]
    public sealed class OpenSnapshot : CompiledIconCsClass
    {
      public TiImage Load_Default()
      {
        // Same 16 by 16 layout as CompareSnapshots. Editing any attribute inside the verbatim
        // string must keep the single-quote style, since a double quote would end the C# literal.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='16' height='16' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk02BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAAAAADDDgAAww4AAAAAAAAAAAAAXk9CP1xaTaFcVkihXFVGoltVR6JbVkujWlZMpFlXTKRZVUykWVRLpVlSSKFZUkmmXkg3O2NCKwBjQisAY0IrAFJmcMFe1vj/RNT8/0LU/P8/1Pz/ONH8/zDK/P8pxvv/JsP6/yXA+/8jufv/Ibf6/0WDme5jQisAY0IrAGNCKwBRaHXHkKWm/5Ti+/+N4Pv/hd37/33a/P901vz/adP7/2DP+/9Wy/r/Tcf6/0PE+/86wPr/YVFEhmNCKwBjQisAVWl1xjqOo//N8v3/lOP9/43g/P+F3fv/fNn7/3PX/P9q0fv/YM/7/1bL+v9LyPr/Q8T7/159gOtjQisAY0IrAFZtd8ae5fv/cpml/83y/f+U4/v/juD8/4Xc+/972vz/c9f7/2nT+/9gz/v/Vcr6/03H+v9DxPv/YTwqcmNCKwBWanbGqOn9/0WOo//P9P7/m+X7/5Tj/f+O4Pv/ht37/3va/P901vz/adP7/2DP+/9Wy/r/TMj7/2NkXcNjQisAVWx3xrDv//9DzPj/m6Wj/8/0/v/N8/7/yfH9/8bv/f/C7/7/vu39/7nq/f+06P3/sOf9/6rm/f+m4v3/YTwqd1VpdcS17/7/Stf+/2SIkP9cgov/WH+I/1Z/i/9TgI7/V4WU/1eHlv9YiZj/WIaV/2OGkv9kbGrHW1VNrGE8KmZWZm/AuvH+/1LY//9R2f7/keT9/41YUv+MU07/rsjT/6bk+P/V8vz/knVr/7KWlP+8z9P0Y0IrAGNCKwBjQisAWGJpucDy/v+98v7/xPP+/974//+MXVX/xZqX/45hV/+5u77xxMzP6I9WSf+iVlL/l19W+WNCKwBjQisAY0IrAGBHOBpbaGm3aXl8wJuoqtTFzM/mnHdt/M14cv/Yk47/kEo+/5BbT/+6YmD/+ce7/8dxa/+OUEf1lllQgGNCKwD///8A////AP///wD///8A////AKh/eFqZUEb/1oiB/+imnv/usaj/9byy//vQxf/+2s3/7a6l/6taWf+XWVDB////AP///wD///8A////AP///wD///8Al1lQoJtPRv/DV0//4X9y//Gcjf/70MX//tbH//O0pf+wW1f/lllQy////wD///8A////AP///wD///8A////AP///wCpf3hPmHJnzZBbT/+6Wlr/+su//86Adv+NUEf6l1lQaP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8Aj1hN/6haU/+VWE/Z////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AJNlWf+aWlGg////AP///wD///8A////AA=='/></svg>");
      }

      /// <summary>
      /// The id comes from this nested type alone, so it does not collide with the Ids of the
      /// sibling icon classes.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.OpenSnapshot));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// The delegate defers the SVG conversion until the Default theme image is actually
				// requested.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }

    /// <summary>
    /// One more icon class with the standard members; nothing is shared with its siblings.
    /// </summary>
    [CompiledIconCs]
    public sealed class PanePreviewToggle : CompiledIconCsClass
    {
      public TiImage Load_Default()
      {
        // A 16 by 16 SVG with a single image element sized to the viewBox, holding a BMP data URI;
        // the string is passed to FromTiSvg unchanged on every call.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='16' height='16' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk02BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAAAAADDDgAAww4AAAAAAAAAAAAA////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8AgWtZzFo9J8xaPSfMWj0nzFo9J8xaPSfMWj0nzFo9J8xaPSfMWj0nzFo9J8xaPSfMWj0nzP///wD///8A////AIFrWcz56uP/27un/9u7p//RvbD/3b+s/9u7p//bu6f/27un/9u7p//bu6f/z7Sj/1o9J8z///8A////AP///wCBa1nM//////nq4f/249f/0b2w//ns5v/56+T/+Oje//fk2v/24dX/9d7S/8+0o/9aPSfM////AP///wD///8AgWtZzP////+vhGH/9+Xc/9G9sP/57+n/+e7o//nr4/+OXTz/ilk5/4xaOv/PtKP/Wj0nzP///wD///8A////AIFrWcz/////+u/p//jo3//RvbD/+/Ls//vx6//57eb/+eni//fm3P/249n/z7Oi/1o9J8z///8A////AP///wCBa1nM/////7CHZP/56uL/0b2w//v18P/79O//+/Dp/49fPf+LWzv/jV07/8+2pv9aPSfM////AP///wD///8AgWtZzP/////89fH/+e3m/9G9sP/89/T//Pfz//vz7v/67+n/+evk//jo3//RvbD/Wj0nzP///wD///8A////AIFrWcz/////sYpo//rw6v/RvbD//fn3/59yTP+aa0j/k2ZE/5BgP/+SY0H/0cK3/1o9J8z///8A////AP///wCBa1nM//////359v/78u7/0b2w//37+P/9+/j//ff0//z08P/68ez/+u7n/9HBtv9aPSfM////AP///wD///8AgWtZzP////+yjGr//PXx/9G9sP/Dk2T/voxe/7GBVv+ldk//nGxI/5pqSP/Rwbb/Wj0nzP///wD///8A////AIFrWcz////////////////56uP/////////////////////////////////+erj/1o9J8z///8A////AP///wDnl27/55du/+eVa//nj2P/5ohZ/+WDUf/jfUr/43hE/+J0Pf/icjn/4nI4/+JyOf/IYi//////AP///wD///8A55du//u1kP/7tI//+7GL//qshv/5qYH/+Kd9//akef/1oXX/9Z1x//SZa//zlWX/zWUx/////wD///8A////AOmhf//poX//6aB9/+mbd//olm//55Jo/+aOYv/liVz/5IVV/+SBT//ke0b/43Y+/+JyOf////8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AA=='/></svg>");
      }

      /// <summary>
      /// Static and initialized from typeof PanePreviewToggle, so every reference to it sees the
      /// same IconId value unless the field is reassigned.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.PanePreviewToggle));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// A new one-element array is returned per call, holding the Default name and the
				// Load_Default delegate.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }

    /// <summary>
    /// Same structure as the icons above: attribute, base class, loader, Id and theme list.
    /// </summary>
    [CompiledIconCs]
    public sealed class SaveSnapshot : CompiledIconCsClass
    {
      public TiImage Load_Default()
      {
        // The root element, viewBox and image element all state 16 by 16, so no scaling is
        // declared between the bitmap and the icon area.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='16' height='16' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk02BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAAAAADDDgAAww4AAAAAAAAAAAAA////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wBgQy+mYEMvzGBDL8yIYj/tloyF65SKgumShn7oj4J65ot9dOSIeW7ieFIx33ZVO91gQy/MYEMvzP///wD///8AYEMvmuirbf/oq23/mXNN/6+lnP/Cm3X/2se0//v7+//w8PD/5OTk/5lmM/+Zc03/6Ktt/2BDL8z///8A////AGBDL5Loq23/6Ktt/5lzTf/Pwrb/t4RR/7+ljP/Z2dn/+/v7//Dw8P+ZZjP/mXNN/+irbf9gQy/M////AP///wBgQy+N6Ktt/+irbf+Zc03/4dTH/6h1Qv+pj3b/s7Oz/9nZ2f/7+/v/mWYz/5lzTf/oq23/YEMvzP///wD///8AYEMvjeirbf/oq23/mXNN/9zSyP/KsJf/yr2x/6mpqf+zs7P/1tLP/5lmM/+Zc03/6Ktt/2BDL8z///8A////AGBDL47oq23/6Ktt/5lzTf+Zc03/mXNN/5lzTf+Zc03/mXNN/5lzTf+Zc03/mXNN/+irbf9gQy/M////AP///wBgQy+O6Ktt/+irbf/oq23/6Ktt/+irbf/oq23/6Ktt/+irbf/oq23/6Ktt/+irbf/oq23/YEMvzP///wD///8AYEMvjeirbf/oq23/mXNN/5lzTf+Zc03/mXNN/5lzTf+Zc03/mXNN/5lzTf/oq23/6Ktt/2BDL8z///8A////AGBDL4roq23/mXNN//r6+v/6+vr/+vr6//r6+v/6+vr/+vr6//r6+v/6+vr/mXNN/+irbf9gQy/M////AP///wBgQy+G6Ktt/5lzTf/6+vr/wcHB/8PDw//Dw8P/xcXF/8XFxf/Hx8f/+vr6/5lzTf/oq23/YEMvzP///wD///8AYEMvhuirbf+Zc03/+vr6//r6+v/6+vr/+vr6//r6+v/6+vr/+vr6//r6+v+Zc03/6Ktt/2BDL8z///8A////AGBDL43oq23/mXNN//r6+v+/v7//wMDA/8LCwv/Dw8P/xMTE/8XFxf/6+vr/mXNN/+irbf9gQy/M////AP///wBgQy+e6Ktt/5lzTf/6+vr/+vr6//r6+v/6+vr/+vr6//r6+v/6+vr/+vr6/5lzTf+Zc03/YEMvzP///wD///8AYEMvsmBDL6JgQy+mYEMvpWBDL6NgQy+iYEMvn2BDL59gQy+fYEMvn2BDL6FgQy+hYEMvpv///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AA=='/></svg>");
      }

      /// <summary>
      /// Tied to typeof SaveSnapshot; the class itself is never created in this code, only its type
      /// is used for the Id.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.SaveSnapshot));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// Lists the single Default theme; the image is built only when its Load_Default
				// delegate is called.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }

    /// <summary>
    /// An icon class in the same single-theme pattern as its siblings.
    /// </summary>
    [CompiledIconCs]
    public sealed class ShowHideZeroPercent : CompiledIconCsClass
    {
      public TiImage Load_Default()
      {
        // Follows the 16 by 16 layout; each call converts this whole literal again and returns a
        // new TiImage.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='16' height='16' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk02BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAAAAADDDgAAww4AAAAAAAAAAAAA////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////ADwoHf+QgXb/PCgd/5CBdv88KB3/kIF2/zwoHf+QgXb/PSke/5GCd/8+Kh//kYJ3/z0pHv+QgXb/PCgd/////wCSg3j/koN4/5KDeP+Sg3j/koN4/5KDeP+ThHn/k4R5/5SFev+Vhnv/lYZ7/5WGev+UhXr/k4R5/5KDeP////8APSkd/5ODef+Tg3n/k4N5/5ODef+UhHr/loZ7/5eHff+Zin//m4uB/5yMgf+bi4H/mYp//5eHff89KR3/////AJSEev+UhHr/lIR6/5SEev+VhXv/l4d8/5mJf/+djYL/oZKH/6aXi///AAD/ppeL/6KTh/+ejoP/lIR6/////wA+Kh7/loZ8/5aGfP+Whnz/mIh+/5uLgP+fj4T/pZaL/62ekv//AAD//wAA//8AAP+un5P/p5iM/z4qHv////8Al4d8/5eHfP+Xh3z/mIh9/5mKfv+djYL/o5SI/6ydkP//AAD//wAA//8AAP//AAD//wAA/66gkv+Xh3z/////AEYyJf///Pb///v0///68f//+e7///nr///46P//9+f///bk///24v//9eD///Xg//703f/+9N3/RjIl/////wBMNyn///z2///79P//+vH///nu///56///+Oj///fn//8AAP//AAD//wAA//8AAP//AAD//vPd/0w3Kf////8AUjst///89v//+/T/AgL//wQE////+ev//phg//6kcP/+sID//wAA//8AAP//AAD//vPd//7z3f9SOy3/////AFhAMf///Pb///v0/wEB////+e7///ns///46f//+Oj///fl///24///AAD///Xg//7z3f/+89z/WEAx/////wBdRTX///z2///79P//+vH///nu///57P//+On///jp///35v//9uP///Xg///14P/+89z//vPc/11FNf////8AYkk4///89v//+/T/AAD//wAA////+ez//pBV//6XX//+nmj//qVx//+reP//q3n//vPc//7z3P9iSTj/////AGdNPP///Pb///v0/wAA////+e7///ns///46P//+Oj///fm///24///9eD///Xg//7z3P/+89z/Z008/////wBqUD7///z2///79P//+vH///nu///57P//+On///jp///35v//9uP///Xg///14P/+89z//vPc/2pQPv////8AalA+/2pQPv9qUD7/alA+/2pQPv9qUD7/alA+/2pQPv9qUD7/alA+/2pQPv9qUD7/alA+/2pQPv9qUD7/////AA=='/></svg>");
      }

      /// <summary>
      /// Built from typeof ShowHideZeroPercent when the class's static fields are first
      /// initialized.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.ShowHideZeroPercent));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// Default is the only key, and its delegate points at Load_Default above.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }

    /// <summary>
    /// The last icon in the container, in the same shape as the rest.
    /// </summary>
    [CompiledIconCs]
    public sealed class Studio : CompiledIconCsClass
    {
      public TiImage Load_Default()
      {
        // A 16 by 16 SVG whose only content is one image element filling the viewBox, with its
        // pixels in a base64 BMP data URI.
        return TiImageConverter.FromTiSvg(@"<svg ti:v='1' width='16' height='16' viewBox='0,0,16,16' xmlns='http://www.w3.org/2000/svg' xmlns:ti='urn:schemas-jetbrains-com:tisvg'><image width='16' height='16' xmlns:xl='http://www.w3.org/1999/xlink' xl:href='data:image/bmp;base64,Qk02BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAAAAADDDgAAww4AAAAAAAAAAAAA////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////ABvF6wB4rK8At6w4Zc6iE7e5sy20xK47UbquVgCsqVcAq41lBb1vUrOvZEr1qlxG+q5kWPG0bHKz0KKsC+bGygAtqt0AnqFtsOimB//oqRL/4Z4e/9WZLf7JnUTIq6ZVHqh1StK+fDb5xYlGuLWBX4G1hVj3vndK/76ChNvjvcYOlWt8gdihNu3aun9svbFqmtKgNvfSjzT/yohA/7V4PfWtfybWyq4kDs+dPwCzglsAqn5cocF6TP+vYET/yImXr72KSuewjjPZmbyhAKbGlACkqoEztoVY7sJ7Qf+4bkT/sHpI7dOobS3YoIYAv3pwALl2alSuY1r/oEpI/6ZZZ/LXnjjuza9D+YLRnhqz3KAAt76OAJd8g2+0aUD/rWNJ/6dXTP+uYln2xoiGZsGBkwCtdn9Hm0tX/4oyRf+QPFn518tjtvfAPf/j0Iry2Nigsd7Ih7a/hkD1pV03wqdYWfqeS1P/mUNR/5xHV/y3cYiVpG+GmnorPv9zITn/mkh27W3ssRrsy1fa9chi//PIef/kt3P/popYq6RvQACpWWSNmD9g/5c9Wv+VOlr/lTld/5Q6Wv6HMlL/izNi/6NIhI1f7rwA5NiKAObCV2TXtF56oZ9+NYGIawCobz4Aq1hnAJVVdpqWP2n/lDVh/5EyWv+QL1j/kjJk/5M0cbuUOHYAYe26AOXXhwDiw10Az7FhAJicgwCDiGoAqG8+AKtVZgCPcHsAhm2BZJdJf9GUN3PtkjVy25E1dIKSNXMAlDh2AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AP///wD///8A////AA=='/></svg>");
      }

      /// <summary>
      /// Derived from typeof Studio, so it belongs to this nested class alone.
      /// </summary>
      public static IconId Id = new CompiledIconCsId(typeof (DotTraceToolbarThemedIcons.Studio));
      public override ThemedIconThemeImage[] GetThemeImages()
      {
				// Like every icon here, a single Default entry whose loader runs only when the
				// delegate is invoked.
				return new ThemedIconThemeImage[]{new ThemedIconThemeImage("Default", Load_Default)};
      }
    }
  }
}
