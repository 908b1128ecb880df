/*
 * Stores a time-sorted list of keyframes, each with a location, a rotation and up to four optional
 * easing curves, and samples it at any time into interLoc and interQuat. Keys are added one at a
 * time through addKeyframe, which keeps them sorted by time. setVMDInterpolation attaches easing
 * curves from a 16-byte block to the last key in that order. processMotion first wraps or clamps
 * the requested time, then finds the two keys around it, starting from the key it found on the
 * previous call. It then blends the locations and rotations of those two keys, and any curve on
 * the earlier key reshapes the blend ratio.
 */
using Rendering.Mathe;

namespace Rendering {
    namespace Model {
        public class MdlMotion {
            /// <summary>
            /// Sets how many straight segments approximate each easing curve, so each curve stores
            /// 17 sample points.
            /// </summary>
            const int kNumCurveIntervals = 16;

            /// <summary>
            /// Count of valid entries in keyArray; the array is always reallocated to exactly this
            /// length, or is null when it is zero.
            /// </summary>
            public int numKeys;
            public MdlMotion.mdlKeyframe[] keyArray;
            /// <summary>
            /// Output of processMotion: the blended location, overwritten on every call that has at
            /// least one key.
            /// </summary>
            public MathVec3 interLoc;
            public MathQuat interQuat;
            /// <summary>
            /// Cache for the bracket search: the index of the key before the last sampled time (-1
            /// means before every key) and that time.
            /// </summary>
            int previousKey;
            double previousTime;

            public MdlMotion() {
                numKeys = 0;
                keyArray = null;
                interLoc = new MathVec3();
                interQuat = new MathQuat();
                previousKey = -1;
                previousTime = 0.0;
            }

            /// <summary>
            /// Releases every keyframe's curves and drops the array but leaves the search cache as
            /// it is; reset clears the cache too.
            /// </summary>
            public void dispose() {
                if ( keyArray != null ) {
                    for ( int i = 0; i < numKeys; i++ ) {
                        if ( keyArray[i] != null ) {
                            keyArray[i].dispose();
                            keyArray[i] = null;
                        }
                    }
                    keyArray = null;
                }
                numKeys = 0;
            }

            public void reset() {
                if ( keyArray != null ) {
                    for ( int i = 0; i < numKeys; i++ ) {
                        if ( keyArray[i] != null ) {
                            keyArray[i] = null;
                        }
                    }
                    keyArray = null;
                }
                numKeys = 0;
                previousKey = -1;
                previousTime = 0.0;
            }

            /// <summary>
            /// Makes a deep copy: each keyframe is rebuilt through its copy constructor, so later
            /// edits to source keys do not reach this motion. When source has no keys, keyArray
            /// stays null after reset.
            /// </summary>
            public void copy( MdlMotion source ) {
                reset();
                numKeys = source.numKeys;
                if ( numKeys != 0 ) {
                    keyArray = new MdlMotion.mdlKeyframe[numKeys];
                    for ( int i = 0; i < numKeys; i++ ) {
                        keyArray[i] = new MdlMotion.mdlKeyframe( source.keyArray[i] );
                    }
                }
                interLoc.x = source.interLoc.x;
                interLoc.y = source.interLoc.y;
                interLoc.z = source.interLoc.z;
                interQuat.copy( source.interQuat );
                previousKey = source.previousKey;
                previousTime = source.previousTime;
            }

            /// <summary>
            /// Grows the array by one on every call and copies the old entries across, then does
            /// one insertion-sort pass. Returns the index where the key finally sits.
            /// </summary>
            public int addKeyframe( double theTime ) {
                MdlMotion.mdlKeyframe newKey = new MdlMotion.mdlKeyframe();
                newKey.keyTime = theTime;
                MdlMotion.mdlKeyframe[] currentArray = keyArray;
                keyArray = new MdlMotion.mdlKeyframe[numKeys + 1];
                for ( int i = 0; i < numKeys; i++ ) {
                    keyArray[i] = currentArray[i];
                }
                keyArray[numKeys] = newKey;
                currentArray = null;

                // Now move the new key into its place in time order.
                int toInsert;
                // Because the test is strictly greater-than, a key with an equal time lands after
                // the existing ones: with times [0,5,10], adding 5 returns index 2.
                for ( toInsert = numKeys; toInsert > 0 && keyArray[toInsert - 1].keyTime > theTime; --toInsert ) {
                    keyArray[toInsert] = keyArray[toInsert - 1];
                }
                keyArray[toInsert] = newKey;
                numKeys++;
                return toInsert;
            }

            /// <summary>
            /// Copies the values into the new key's own vector and quaternion, so the caller's
            /// objects are not shared with it.
            /// </summary>
            public int addKeyframe( double theTime, MathQuat quaternion, MathVec3 location ) {
                int index = addKeyframe( theTime );
                MdlMotion.mdlKeyframe thisKey = keyArray[index];
                thisKey.keyLocation.x = location.x;
                thisKey.keyLocation.y = location.y;
                thisKey.keyLocation.z = location.z;
                thisKey.keyRotation.copy( quaternion );
                return index;
            }

            /// <summary>
            /// In looping mode a time exactly equal to fullDuration is kept rather than wrapped to
            /// 0. The bracket search also relies on keyArray staying sorted, which addKeyframe
            /// ensures.
            /// </summary>
            public void processMotion( double theTime, double fullDuration, bool looping ) {
                if ( numKeys == 0 ) return; // Nothing to do

                // First, adjust our time in terms of the total duration.
                if ( looping ) {
                    if ( theTime < 0.0 ) {
                        // C# % keeps the sign of the dividend: with a duration of 30, time -3
                        // gives -3 % 30 = -3, so the result is 27. Time 35 gives 5.
                        theTime = fullDuration + ( theTime % fullDuration );
                    } else if ( theTime > fullDuration ) {
                        theTime = theTime % fullDuration;
                    }
                } else {
                    if ( theTime < 0.0 ) {
                        theTime = 0.0;
                    } else if ( theTime > fullDuration ) {
                        theTime = fullDuration;
                    }
                }

                // If the first key starts after time zero, the shared all-zero key kZeroKey stands
                // in for it at time 0.
                if ( theTime == 0.0 ) {
                    // At time 0, use the first key directly.
                    MdlMotion.mdlKeyframe thisKey = (keyArray[0].keyTime <= 0.0 ? keyArray[0] : kZeroKey);
                    interLoc.x = thisKey.keyLocation.x;
                    interLoc.y = thisKey.keyLocation.y;
                    interLoc.z = thisKey.keyLocation.z;
                    interQuat.copy( thisKey.keyRotation );
                    return;
                }

                // Find the bracketing keys.
                int first, second;
                if ( theTime <= 0.0 ) {
                    first = (keyArray[0].keyTime <= 0.0 ? 0 : -1);
                } else if ( theTime >= fullDuration ) {
                    first = numKeys - 1;
                } else {
                    // Walks forward or backward from the last bracket, so steady playback in
                    // either direction usually moves only a step or two instead of scanning every
                    // key.
                    first = previousKey;
                    if ( theTime >= previousTime ) {
                        while ( first + 1 < numKeys && keyArray[first + 1].keyTime <= theTime ) {
                            ++first;
                        }
                    } else {
                        while ( first - 1 >= 0 && keyArray[first - 1].keyTime >= theTime ) {
                            --first;
                        }
                        // Backward walks stop on a key whose time is at or after theTime; this
                        // step backs off one more so the key before the time is the one kept.
                        if ( first >= 0 && keyArray[first].keyTime >= theTime ) --first;
                    }
                }

                // After the last key, both brackets are the same key, so motiondur is 0, ratio
                // becomes 0 and the last pose is held.
                if ( (second = first + 1) == numKeys ) second = first;

                previousKey = first;
                previousTime = theTime;

                // A bracket of -1 means the time is before the first key, so the segment starts
                // from kZeroKey at time 0.
                MdlMotion.mdlKeyframe key1 = ( first < 0 ) ? kZeroKey : keyArray[first];
                MdlMotion.mdlKeyframe key2 = ( second < 0 ) ? kZeroKey : keyArray[second];
                double motiondur = key2.keyTime - key1.keyTime;
                // Adding a full duration handles a segment or elapsed time that crosses the loop
                // point, so both values stay non-negative.
                if ( motiondur < 0.0 ) motiondur += fullDuration;
                double curtime = theTime - key1.keyTime;
                if ( curtime < 0.0 ) curtime += fullDuration;
                double ratio;
                if ( motiondur == 0.0 ) {
                    ratio = 0.0;
                } else {
                    // Keys at times 0 and 10 sampled at 4 give curtime 4 and motiondur 10, so
                    // ratio is 0.4.
                    ratio = curtime / motiondur;
                }

                // Now take our ratio and calculate adjusted ratios for each part.
                MdlMotion.mdlCurve[] curves = key1.curves;
                // The curves come from the earlier key, so each key's curves shape the segment
                // that leads out of it. A null slot means plain linear blending for that channel.
                if ( curves[0] != null ) {
                    interLoc.x = key1.keyLocation.x + (key2.keyLocation.x - key1.keyLocation.x) * curves[0].linearToCurvedRatio( ratio );
                } else {
                    interLoc.x = key1.keyLocation.x + (key2.keyLocation.x - key1.keyLocation.x) * ratio;
                }
                if ( curves[1] != null ) {
                    interLoc.y = key1.keyLocation.y + (key2.keyLocation.y - key1.keyLocation.y) * curves[1].linearToCurvedRatio( ratio );
                } else {
                    interLoc.y = key1.keyLocation.y + (key2.keyLocation.y - key1.keyLocation.y) * ratio;
                }
                if ( curves[2] != null ) {
                    interLoc.z = key1.keyLocation.z + (key2.keyLocation.z - key1.keyLocation.z) * curves[2].linearToCurvedRatio( ratio );
                } else {
                    interLoc.z = key1.keyLocation.z + (key2.keyLocation.z - key1.keyLocation.z) * ratio;
                }
                if ( curves[3] != null ) {
                    // Rotation uses its own curve slot and is blended spherically between the two
                    // key quaternions.
                    interQuat.slerp( key1.keyRotation, key2.keyRotation, curves[3].linearToCurvedRatio( ratio ) );
                } else {
                    interQuat.slerp( key1.keyRotation, key2.keyRotation, ratio );
                }
            }

            /// <summary>
            /// Reads 16 bytes from startIndex, which the caller must supply, arranged as four
            /// groups of four with one byte per channel in each group. Each byte is scaled by
            /// 1/127.
            /// </summary>
            public void setVMDInterpolation( byte[] dataBytes, int startIndex ) {
                if ( numKeys == 0 ) return; // Nothing to do
                MdlMotion.mdlKeyframe thisKey = keyArray[numKeys - 1]; // For now, apply these tables to most recent key.
                for ( int i = 0; i < 4; ++i ) {
                    // A channel gets a new curve only if either of its byte pairs differ.
                    // Otherwise any curve that key already had on that channel stays in place.
                    if ( dataBytes[startIndex + i] != dataBytes[startIndex + i + 4] || dataBytes[startIndex + i + 8] != dataBytes[startIndex + i + 12] ) {
                        double targetX1 = (double)dataBytes[startIndex + i] / 127.0;
                        double targetX2 = (double)dataBytes[startIndex + 4 + i] / 127.0;
                        double targetY1 = (double)dataBytes[startIndex + 8 + i] / 127.0;
                        double targetY2 = (double)dataBytes[startIndex + 12 + i] / 127.0;
                        thisKey.curves[i] = new mdlCurve( targetX1, targetX2, targetY1, targetY2 );
                    }
                }
            }

            /// <summary>
            /// A cubic Bezier easing curve running from (0,0) to (1,1), with two inner control
            /// points. Its 3x and 6x multiples are cached for calcX and calcY.
            /// </summary>
            public class mdlCurve {
                double x1, y1, x2, y2;
                double x1_3, y1_3, x2_3, y2_3;
                double x1_6, y1_6;
                /// <summary>
                /// The field initializers give every instance its own sample arrays before any
                /// constructor body runs. That is why the copy constructor can fill them in place.
                /// </summary>
                double[] pointsX = new double[kNumCurveIntervals + 1];
                double[] pointsY = new double[kNumCurveIntervals + 1];

                public mdlCurve( mdlCurve source ) {
                    copy( source );
                }

                /// <summary>
                /// Samples the curve at 17 evenly spaced parameter values. linearToCurvedRatio
                /// later looks up times in these samples instead of solving the cubic.
                /// </summary>
                public mdlCurve( double x1, double y1, double x2, double y2 ) {
                    this.x1 = x1; this.y1 = y1; this.x2 = x2; this.y2 = y2;
                    x1_3 = x1 * 3.0; y1_3 = y1 * 3.0;
                    x2_3 = x2 * 3.0; y2_3 = y2 * 3.0;
                    x1_6 = x1 * 6.0; y1_6 = y1 * 6.0;
                    // Precalculate our points.
                    for ( int index = 0; index <= kNumCurveIntervals; index++ ) {
                        double ratio = (double)index / (double)kNumCurveIntervals;
                        pointsX[index] = calcX( ratio );
                        pointsY[index] = calcY( ratio );
                    }
                }

                public void copy( mdlCurve source ) {
                    x1 = source.x1; y1 = source.y1; x2 = source.x2; y2 = source.y2;
                    x1_3 = source.x1_3; y1_3 = source.y1_3;
                    x2_3 = source.x2_3; y2_3 = source.y2_3;
                    x1_6 = source.x1_6; y1_6 = source.y1_6;
                    for ( int index = 0; index <= kNumCurveIntervals; index++ ) {
                        pointsX[index] = source.pointsX[index];
                        pointsY[index] = source.pointsY[index];
                    }
                }

                /// <summary>
                /// This is the expanded Bezier form. With x1=1/3 and x2=2/3, the cubic and square
                /// terms cancel and calcX(t) is just t.
                /// </summary>
                public double calcX( double ratio ) {
                    double ratioSquared = ratio * ratio;
                    return ((x1_3 - x2_3 + 1.0) * ratioSquared * ratio) + ((x2_3 - x1_6) * ratioSquared) + (x1_3 * ratio);
                }
                public double calcY( double ratio ) {
                    double ratioSquared = ratio * ratio;
                    return ((y1_3 - y2_3 + 1.0) * ratioSquared * ratio) + ((y2_3 - y1_6) * ratioSquared) + (y1_3 * ratio);
                }

                /// <summary>
                /// Inputs at or beyond the ends are clamped to 0 and 1.
                /// </summary>
                public double linearToCurvedRatio( double ratio ) {
                    if ( ratio <= 0.0 ) return 0.0;
                    if ( ratio >= 1.0 ) return 1.0;
                    // If not bounded, do some linear approximations to our curve.
                    for ( int index = 1; index <= kNumCurveIntervals; index++ ) {
                        // Takes the first sample whose X passes the input and interpolates Y
                        // linearly within that segment. On a linear curve an input of 0.4 falls
                        // between samples 0.375 and 0.4375, giving percent 0.4 and output 0.4.
                        if ( pointsX[index] > ratio ) {
                            // Found it.
                            double percent =
                                (ratio - pointsX[index - 1]) / (pointsX[index] - pointsX[index - 1]);
                            return pointsY[index - 1] + (pointsY[index] - pointsY[index - 1]) * percent;
                        }
                    }
                    // Reached only if no sample X exceeds the input; sample 16 sits at the curve's
                    // end point, where X is 1.
                    return 1.0; // Didn't find? Just assume 1.0.
                }
            }

            /// <summary>
            /// A single pose at one time. The location and rotation objects are created once and
            /// overwritten in place by copy.
            /// </summary>
            public class mdlKeyframe {
                public double keyTime;
                public MathVec3 keyLocation;
                public MathQuat keyRotation;
                // Curves have this order, matching MDL/VMD:
                // 0: Location X, 1: Location Y, 2: Location Z, 3: Rotation
                public MdlMotion.mdlCurve[] curves = new MdlMotion.mdlCurve[4]; // Defaults to null.

                public mdlKeyframe() {
                    keyLocation = new MathVec3();
                    keyRotation = new MathQuat();
                    curves[0] = curves[1] = curves[2] = curves[3] = null;
                }

                /// <summary>
                /// Runs the default constructor first so the vector, quaternion and curve array
                /// exist before copy writes into them.
                /// </summary>
                public mdlKeyframe( mdlKeyframe source ) : this() {
                    copy( source );
                }

                public void dispose() {
                    for ( int i = 0; i < 4; i++ ) {
                        if ( curves[i] != null ) {
                            curves[i] = null;
                        }
                    }
                }

                /// <summary>
                /// Reuses an existing curve object where both sides have one, creates one where
                /// only the source has it, and clears slots the source lacks.
                /// </summary>
                public void copy( mdlKeyframe source ) {
                    keyTime = source.keyTime;
                    keyLocation.x = source.keyLocation.x;
                    keyLocation.y = source.keyLocation.y;
                    keyLocation.z = source.keyLocation.z;
                    keyRotation.copy( source.keyRotation );
                    for ( int i = 0; i < 4; i++ ) {
                        if ( source.curves[i] != null ) {
                            if ( curves[i] != null ) {
                                curves[i].copy( source.curves[i] );
                            } else {
                                curves[i] = new mdlCurve( source.curves[i] );
                            }
                        } else if ( curves[i] != null ) {
                            curves[i] = null;
                        }
                    }
                }
            }

            /// <summary>
            /// One keyframe shared by every motion, with time 0, a default location and rotation,
            /// and no curves. processMotion only reads it.
            /// </summary>
            static mdlKeyframe kZeroKey = new MdlMotion.mdlKeyframe();
        }
    }
}
