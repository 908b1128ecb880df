/*
 * Produces a smoothly wandering value by playing back a chain of cubic Bezier segments, each
 * lasting curveDuration, whose y control points are random. start builds the first segment and
 * resets time. processFrame uses up the elapsed time, chaining a fresh segment whenever one ends,
 * and then samples the current segment into animValue.
 */
using Rendering.Paths;
using Rendering.Platform;
namespace App.Doc
{
class BezierAnim
{
  public double animValue;
  public double curveDuration;
  BezierCurve theCurve;
  double timeRemaining;

  public BezierAnim()
  {
    animValue = 0.0;
    curveDuration = 8.0;
    timeRemaining = curveDuration;
    theCurve = new BezierCurve();
    start();
  }

  public void dispose()
  {
    if (theCurve != null)
    {
      theCurve = null;
    }
  }

  public void start()
  {
    theCurve.p0x = 0.0;
    theCurve.p0y = 0.0;
    theCurve.p1x = 0.0;
    // Each random term is doubled and shifted down by one, so a raw 0.25 becomes -0.5.
    theCurve.p1y = MyRandom.classRandomDouble()*2.0-1.0;
    theCurve.p2x = 1.0;
    theCurve.p2y = MyRandom.classRandomDouble()*2.0-1.0;
    theCurve.p3x = 1.0;
    theCurve.p3y = MyRandom.classRandomDouble()*2.0-1.0;
    theCurve.touched = true;
    animValue = 0.0;
    timeRemaining = curveDuration;
  }

  public void processFrame(double elapsedTime)
  {
    // Loops so that one long frame can run through several whole segments; zero or negative
    // elapsed time skips straight to sampling.
    while (elapsedTime > 0.0)
    {
      if (timeRemaining < elapsedTime)
      {
        elapsedTime -= timeRemaining;
        timeRemaining = curveDuration;
        // The new segment starts where the old one ended, and p1y mirrors the old p2y through that
        // point so the slope carries over: p2y 0.2 and p3y 0.5 give p1y 0.8.
        theCurve.p0y = theCurve.p3y;
        theCurve.p1y = theCurve.p3y-(theCurve.p2y-theCurve.p3y);
        theCurve.p3y = MyRandom.classRandomDouble()*2.0-1.0;
        // absY shrinks as p3y nears ±1. For p3y 0.6 it is 0.4, so p2y lands within 0.2 to 1.0 for
        // random terms in -1..1.
        double absY = 1.0-((theCurve.p3y < 0.0) ? -theCurve.p3y : theCurve.p3y);
        theCurve.p2y = (MyRandom.classRandomDouble()*2.0-1.0)*absY+theCurve.p3y;
        theCurve.touched = true;
      }
      else
      {
        timeRemaining -= elapsedTime;
        elapsedTime = 0.0;
      }
    }
    // This is the progress through the segment: 2 of 8 left gives a parameter of 0.75.
    animValue = theCurve.getLocationY(1.0-(timeRemaining/curveDuration));
  }
}

}
