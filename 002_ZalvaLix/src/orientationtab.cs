/*
 * Tracks its allocated size and sets outerStack to vertical when the page is wider than tall, and
 * to horizontal otherwise.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZalvaLix
{
    internal class orientationtab : TabbedPage
    {
        //
        // Résumé :
        //     Layout orientation for inner Stack element
        public StackOrientation outerStack;

        private double backwidth;

        private double backheight;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Recomputed only when the width or the stored height changes; e.g. 800 by 480 gives
            // Vertical, while a square size gives Horizontal because the width is not greater.
            if (width != backwidth || backheight != base.Height)
            {
                backwidth = width;
                backheight = height;
                if (width > height)
                {
                    outerStack = StackOrientation.Vertical;
                }
                else
                {
                    outerStack = StackOrientation.Horizontal;
                }
            }
        }
    }
}
