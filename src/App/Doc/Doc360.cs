/*
 * Holds the view state of a 360 scene: projection settings, rotation angles, scale and flips, plus
 * chase values that trail the angles and scale for smooth motion. copyFromSpecs3D and
 * copyToSpecs3D move projection settings to and from MathSpecs3D. takeSnapshot and restoreSnapshot
 * save and bring back the state through copy. adjustTransformations keeps values finite and in
 * range. processFrame drifts the angles while animation is on and eases the chase values toward
 * their targets each frame.
 */
using App.Menus;
using Rendering.Mathe;
using System;
namespace App.Doc
{

class Doc360
{
  /// <summary>
  /// Saved copy made by takeSnapshot. It is null until the first snapshot, and its own snapshot
  /// stays null because copy skips this field.
  /// </summary>
  public Doc360 snapshot;

  // The following are only maintained in the root Doc360
  public MathUV360 auto360;
  public MenuType360.Values type360;
  public MenuView360.Values view360;

  // Initial user pespective settings of sphere
  public MathQuat defaultView;

  // Rotations and scales
  public MathQuat rotation;
  public MathVec3 angles;
  public double tempAngleZ;
  public double scale;
  /// <summary>
  /// These lag behind angles and scale, and processFrame closes part of the gap each frame. Any 360
  /// wrap of an angle shifts its chase value by the same amount, so the gap stays put.
  /// </summary>
  public MathVec3 chaseAngles;
  public double chaseScale;

  // Type and parameters of currently selected 360 scene projection type
  public double heightAngle;
  public double sphereBounds;
  public double fieldOfView;
  public double stitchingOverlap;

  // Flip the texture orientation
  public bool verticalTexture;

  // Flip the texture orientation
  public bool flipHorz;
  public bool flipVert;

  // Used to slowly move the scene around
  bool animationOn;
  /// <summary>
  /// Each curve supplies the drift rate for one axis; the z angle is never animated.
  /// </summary>
  BezierAnim animCurveX;
  BezierAnim animCurveY;

  public Doc360()
  {
    snapshot = null;

    auto360 = MathUV360.flat360;
    type360 = MenuType360.Values.auto;
    view360 = MenuView360.Values.natural;

    defaultView = new MathQuat();

    rotation = new MathQuat();
    angles = new MathVec3();
    tempAngleZ = 0.0;
    scale = 1.0;

    chaseAngles = new MathVec3();
    chaseScale = scale;

    heightAngle = 90.0;
    sphereBounds = 0.0;
    fieldOfView = 180.0;
    stitchingOverlap = 6.5;

    verticalTexture = false;

    flipHorz = false;
    flipVert = false;

    animationOn = false;
    animCurveX = new BezierAnim();
    animCurveY = new BezierAnim();
  }

  public void dispose()
  {
    if (snapshot != null)
    {
      snapshot.dispose();
      snapshot = null;
    }
    if (defaultView != null)
    {
      defaultView = null;
    }
    if (rotation != null)
    {
      rotation = null;
    }
    if (angles != null)
    {
      angles = null;
    }
    if (chaseAngles != null)
    {
      chaseAngles = null;
    }
    if (animCurveX != null)
    {
      animCurveX.dispose();
      animCurveX = null;
    }
    if (animCurveY != null)
    {
      animCurveY.dispose();
      animCurveY = null;
    }
  }

  public void copyFromSpecs3D(MathSpecs3D specs360, bool includeType)
  {
    if (includeType)
    {
      // none, flat360 and screen are never stored as type360, so these types leave the current
      // menu choice alone.
      if ((specs360.uvType != MathUV360.none) &&
          (specs360.uvType != MathUV360.flat360) &&
          (specs360.uvType != MathUV360.screen))
      {
        type360 = MenuType360.convertType360ToValue(specs360.uvType);
      }
    }
    // -1024.0 marks a field as unset, so only the values that are given overwrite the current
    // ones.
    if (specs360.sphereBounds != -1024.0)
      sphereBounds = specs360.sphereBounds;
    if (specs360.fieldOfView != -1024.0)
      fieldOfView = specs360.fieldOfView;
    if (specs360.stitchingOverlap != -1024.0)
      stitchingOverlap = specs360.stitchingOverlap;
    if (specs360.heightAngle != -1024.0)
      heightAngle = specs360.heightAngle;
  }

  public void copyToSpecs3D(MathSpecs3D specs360)
  {
    specs360.uvType = MenuType360.convertValueToType360(type360, verticalTexture);
    // The screen view is written only for the screen type; for other types screenView keeps
    // whatever it held.
    if (specs360.uvType == MathUV360.screen)
      specs360.screenView = MenuView360.convertValueToView360(view360);
    specs360.sphereBounds = sphereBounds;
    specs360.fieldOfView = fieldOfView;
    specs360.stitchingOverlap = stitchingOverlap;
    specs360.heightAngle = heightAngle;
  }

  public MathUV360 getType360(bool getAutoType)
  {
    // auto360 is returned both on request and whenever the menu choice is auto.
    if (getAutoType || (type360 == MenuType360.Values.auto))
      return auto360;
    return MenuType360.convertValueToType360(type360, verticalTexture);
  }

  public void resetTransformations(bool resetChaseValues)
  {
    scale = 1.0;
    defaultView.loadIdentity();
    rotation.loadIdentity();
    angles.x = 0.0;
    angles.y = 0.0;
    angles.z = 0.0;
    tempAngleZ = 0.0;
    flipHorz = false;
    flipVert = false;
    // Without resetChaseValues the chase values keep their old state, so processFrame then eases
    // the view back to identity instead of jumping.
    if (resetChaseValues)
    {
      chaseScale = scale;
      chaseAngles.x = angles.x;
      chaseAngles.y = angles.y;
      chaseAngles.z = angles.z;
    }
  }

  public void adjustTransformations()
  {
    // Sanity check
    if ((Double.IsNaN(scale)) || (Double.IsInfinity(scale)))
    {
      scale = 1.0;
      chaseScale = scale;
    }
    if ((Double.IsNaN(angles.x)) || (Double.IsInfinity(angles.x)))
    {
      angles.x = 0.0;
      chaseAngles.x = angles.x;
    }
    if ((Double.IsNaN(angles.y)) || (Double.IsInfinity(angles.y)))
    {
      angles.y = 0.0;
      chaseAngles.y = angles.y;
    }
    if ((Double.IsNaN(angles.z)) || (Double.IsInfinity(angles.z)))
    {
      angles.z = 0.0;
      chaseAngles.z = angles.z;
    }
    if ((Double.IsNaN(tempAngleZ)) || (Double.IsInfinity(tempAngleZ)))
      tempAngleZ = 0.0;

    // Bound the scale and angles to prevent flipping orientation or extreme settings
    if (scale < 0.01)
    {
      scale = 0.01;
      chaseScale = scale;
    }
    else if (scale > 16.0)
    {
      scale = 16.0;
      chaseScale = scale;
    }
    // Each call wraps by a single 360 step and shifts the chase value the same way: 200 becomes
    // -160 and a chase of 190 becomes -170, keeping their gap of 10.
    if (angles.x < -180.0)
    {
      angles.x += 360.0;
      chaseAngles.x += 360.0;
    }
    else if (angles.x > 180.0)
    {
      angles.x -= 360.0;
      chaseAngles.x -= 360.0;
    }
    if (angles.y < -180.0)
    {
      angles.y += 360.0;
      chaseAngles.y += 360.0;
    }
    else if (angles.y > 180.0)
    {
      angles.y -= 360.0;
      chaseAngles.y -= 360.0;
    }
    if (angles.z < -180.0)
    {
      angles.z += 360.0;
      chaseAngles.z += 360.0;
    }
    else if (angles.z > 180.0)
    {
      angles.z -= 360.0;
      chaseAngles.z -= 360.0;
    }
    if (tempAngleZ < -180.0)
      tempAngleZ += 360.0;
    else if (tempAngleZ > 180.0)
      tempAngleZ -= 360.0;
  }

  /// <summary>
  /// target is the source here: its values are copied into this object.
  /// </summary>
  public void copy(Doc360 target, bool copyChaseValues)
  {
    // All except snapshot
    auto360 = target.auto360;
    type360 = target.type360;
    view360 = target.view360;
    defaultView.copy(target.defaultView);
    scale = target.scale;
    rotation.copy(target.rotation);
    angles.copy(target.angles);
    tempAngleZ = target.tempAngleZ;
    heightAngle = target.heightAngle;
    sphereBounds = target.sphereBounds;
    fieldOfView = target.fieldOfView;
    stitchingOverlap = target.stitchingOverlap;
    verticalTexture = target.verticalTexture;
    flipHorz = target.flipHorz;
    flipVert = target.flipVert;
    // When chase values are not copied, the view eases from where it is to the copied state.
    if (copyChaseValues)
    {
      chaseAngles.copy(target.chaseAngles);
      chaseScale = target.chaseScale;
    }
  }

  public void takeSnapshot()
  {
    // Created on first use.
    if (snapshot == null)
    {
      snapshot = new Doc360();
    }
    snapshot.copy(this, true);
  }

  public void restoreSnapshot(bool restoreChaseValues)
  {
    if (snapshot != null)
    {
      copy(snapshot, restoreChaseValues);
    }
  }

  public bool processFrame(double elapsedTime, double elapsedPow80)
  {
    bool animating = false;
    // Adds animValue times 30 times elapsedTime to each angle, then wraps the angles back into
    // -180..180 as adjustTransformations does.
    if (animationOn)
    {
      animCurveX.processFrame(elapsedTime);
      animCurveY.processFrame(elapsedTime);
      angles.x += (animCurveX.animValue * 30.0 * elapsedTime);
      angles.y += (animCurveY.animValue * 30.0 * elapsedTime);
      if (angles.x > 180.0)
      {
        angles.x -= 360.0;
        chaseAngles.x -= 360.0;
      }
      else if (angles.x < -180.0)
      {
        angles.x += 360.0;
        chaseAngles.x += 360.0;
      }
      if (angles.y > 180.0)
      {
        angles.y -= 360.0;
        chaseAngles.y -= 360.0;
      }
      else if (angles.y < -180.0)
      {
        angles.y += 360.0;
        chaseAngles.y += 360.0;
      }
    }
    // Each chase value closes the fraction one80 of its gap per call. With elapsedPow80 at 0.8 and
    // a gap of 10, the chase value moves by 2.
    double one80 = 1.0-elapsedPow80;
    double diff = scale-chaseScale;
    if (diff != 0.0)
    {
      // Gaps smaller than 0.00001 snap shut so that the easing ends and the method can return
      // false.
      if ((diff < 0.00001) && (diff > -0.00001))
        chaseScale = scale;
      else
        chaseScale += diff * one80;
      animating = true;
    }
    diff = angles.x-chaseAngles.x;
    if (diff != 0.0)
    {
      // Angle gaps take the short way round: angles.x 170 with a chase of -170 gives 340, wrapped
      // to -20, so the chase value moves down past -180 rather than back through 0.
      if (diff > 180.0)
        diff -= 360.0;
      else if (diff < -180.0)
        diff += 360.0;
      if ((diff < 0.00001) && (diff > -0.00001))
        chaseAngles.x = angles.x;
      else
        chaseAngles.x += diff * one80;
      animating = true;
    }
    diff = angles.y-chaseAngles.y;
    if (diff != 0.0)
    {
      if (diff > 180.0)
        diff -= 360.0;
      else if (diff < -180.0)
        diff += 360.0;
      if ((diff < 0.00001) && (diff > -0.00001))
        chaseAngles.y = angles.y;
      else
        chaseAngles.y += diff * one80;
      animating = true;
    }
    diff = angles.z-chaseAngles.z;
    if (diff != 0.0)
    {
      if (diff > 180.0)
      diff -= 360.0;
      else if (diff < -180.0)
        diff += 360.0;
      if ((diff < 0.00001) && (diff > -0.00001))
        chaseAngles.z = angles.z;
      else
        chaseAngles.z += diff * one80;
      animating = true;
    }
    // True if any chase value still had a gap at the start of this call.
    return animating;
  }

  public bool getAnimateOn()
  {
    return animationOn;
  }
    
  public void setAnimateOn(bool animateOn)
  {
    // The curves restart only on the switch from off to on, so calling this again with true does
    // not reset the drift.
    if (animateOn != animationOn)
    {
      animationOn = animateOn;
      if (animationOn)
      {
        animCurveX.start();
        animCurveY.start();
      }
    }
  }
}

}
