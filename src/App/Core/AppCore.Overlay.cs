/*
 * Draws a fading four-part text overlay above the UI while fileNameTime is nonzero, and tracks
 * window focus, refreshing the title and UI colors when focus is gained.
 */
namespace App.Core
{
    internal partial class AppCore
    {
        public void renderFrameAboveUI()
        {
            Rendering.Core.CoreCamera camera = renderEngine.activeCamera;
            renderEngine.setViewPort(camera.envViewport);
            if (fileNameTime != 0d)
            {
                // Opacity follows fileNameTime but is capped at 1, so 0.4 draws at 0.4 and 3.0
                // draws fully opaque.
                double alpha = fileNameTime < 1d ? fileNameTime : 1d;
                double textScale = theDoc.usableMinRadius * 0.05;
                // The matching pop restores the camera after the overlay's transforms.
                camera.push();
                camera.setLoc(0d, theDoc.screenRadiusUsable.y - textScale * 0.7, 0d);
                camera.setScale(textScale);
                textFileInfo[0].render(renderEngine, alpha);
                camera.setScale(1.2);
                camera.setLoc(0d, -1.15, 0d);
                textFileInfo[1].render(renderEngine, alpha);
                camera.setLoc(0d, -1.15, 0d);
                camera.setScale(0.8333);
                textFileInfo[2].render(renderEngine, alpha);
                // Puts item 3 beside item 2, separated by both half-widths plus a gap of 1.
                camera.setLoc(textFileInfo[2].getRadiusX() + 1d + textFileInfo[3].getRadiusX(), 0d, 0d);
                camera.setScale(0.8333);
                textFileInfo[3].render(renderEngine, alpha);
                camera.pop();
            }
        }

        public void setFocus(bool hasFocus, bool showFocus)
        {
            this.hasFocus = hasFocus;
            // Losing focus only records the flag.
            if (hasFocus)
            {
                if (showFocus)
                {
                    focusTime = 0.5;
                }
                needToSetWindowTitle = true;
                applyColorsForUI();
            }
        }
    }
}
