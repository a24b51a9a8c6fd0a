/*
 * Storyboard segue that swaps pages within one window rather than opening a new one. Perform makes
 * the destination view controller the window's content, then detaches the source controller from
 * its parent.
 */
using AppKit;
using Foundation;
using System;

namespace CustomButton.Segues
{
    [Register("PageNavigationSegue")]
    public class PageNavigationSegue : NSStoryboardSegue
    {
        public PageNavigationSegue()
        {
        }

        public PageNavigationSegue(string identifier, NSObject sourceController, NSObject destinationController) : base(identifier, sourceController, destinationController)
        {
        }
        public PageNavigationSegue(IntPtr handle) : base(handle)
        {
        }
        public PageNavigationSegue(NSObjectFlag x) : base(x)
        {
        }
        public override void Perform()
        {
            var sourceController = SourceController as NSViewController;
            var destinationController = DestinationController as NSViewController;
            // The window is reached through the source's view, so this swap has to happen before
            // the source is removed.
            sourceController.View.Window.ContentViewController = destinationController;
            sourceController.RemoveFromParentViewController();
        }
    }
}
