/*
 * Defines per-frame GIF settings and the program entry, which configures Windows Forms, shows a
 * splash window, then runs a tabbed window whose pages are MovinGifMenuSet instances.
 */
using System;
using System.Windows.Forms;
using System.IO;
using PelsaVan.Drawing;

namespace PelsaVan.MovinGif
{
   /// <summary>
   /// 提供有關 GIF 文件片段的相關設定的類型。
   /// </summary>
   public struct GifSegment
   {
      /// <summary>
      /// 獲取或設定源頭圖像數據。
      /// </summary>
      public ImageData Image { get; set; }
      /// <summary>
      /// 獲取或設定源頭圖像文件信息。
      /// </summary>
      public FileInfo File { get; set; }
      /// <summary>
      /// 獲取或設定要採用的處理方式。
      /// </summary>
      public GifData.DisposalMethod DisposalMothod { get; set; }
      /// <summary>
      /// 獲取或設定切換時間。
      /// </summary>
      public int Interval { get; set; }
      /// <summary>
      /// 獲取或設定一個值，表示是否需要局部色表。
      /// </summary>
      public bool LocalColorTable { get; set; }
   }

   static class _PelsaVanMovinGifCreator
   {
      /// <summary>
      /// Windows Forms needs a single-threaded apartment for the clipboard and common dialogs.
      /// </summary>
      [STAThread]
      static void Main(string[] args)
      {
         Application.EnableVisualStyles();
         // Must run before any window is created, so it comes before the splash window.
         Application.SetCompatibleTextRenderingDefault(false);
         PelsaVan.Windows.Forms.WindowForms.ShowSplashWindow();
         // Blocks until the returned window closes; the lambda builds one MovinGifMenuSet for each
         // page info.
         Application.Run(PelsaVan.Windows.Forms.WindowForms.TabPage(
            pageInfo => new MovinGifMenuSet(pageInfo), "Movin'Gif Creator", false));
      }
   }
}
