/*
 * Keeps a fixed pool of kLightMaxNum lights and, for a given point, picks up to kShaderMaxLights
 * of them and flattens their view-space data into float arrays for a shader. There are three
 * floats per light for vectors and colours, and one for cutoff and exponent. lightListNum is one
 * past the highest index ever set. chooseLights ranks lights into closestLights, and
 * setChosenLights packs them and sets lightShaderNum. applyCamera must run before the selection so
 * the mv values it reads are current. A small stack of nested attenuation scales affects
 * attenuation set afterwards and the reach used in ranking. disableAllLighting nests by count.
 */
using System;

namespace Rendering.Core {
	public class CoreLighting {
		public const int kLightMaxNum = 32;

		public const int kShaderMaxLights = 8;

		public int lightListNum;
		public int lightShaderNum;

		/// <summary>
		/// Packed xyz per shader slot; slot i occupies indices 3i to 3i+2.
		/// </summary>
		public float[] lightShaderPosition = new float[kShaderMaxLights * 3];
		public float[] lightShaderAttenuation = new float[kShaderMaxLights * 3];

		public float[] lightShaderDiffuse = new float[kShaderMaxLights * 3];
		public float[] lightShaderSpecular = new float[kShaderMaxLights * 3];
		public float[] lightShaderAmbient = new float[] { 0.5f, 0.5f, 0.5f };

		public float[] lightShaderSpotDir = new float[kShaderMaxLights * 3];
		public float[] lightShaderSpotCosCutoff = new float[kShaderMaxLights];
		public float[] lightShaderSpotExponent = new float[kShaderMaxLights];

		/// <summary>
		/// All entries are allocated in the constructor, so any index 0 to 31 is valid until
		/// dispose.
		/// </summary>
		CoreLight[] theLights = new CoreLight[kLightMaxNum];

		/// <summary>
		/// Stack depth for attenuationSetScale; a ninth push without a restore runs past
		/// attenuationScales and throws.
		/// </summary>
		const int kMaxAttenuationScales = 8; // How many nested levels available
		int closestNumLights;
		int[] closestLights = new int[kShaderMaxLights];

		int disableCount;
		int disableMemNumLights;
		int attentuationIndex;
		double attentuationScale;
		double[] attenuationScales = new double[kMaxAttenuationScales];
		double attentuationFactorLinear;
		double attentuationFactorSquared;

		public CoreLighting() {
			for (int a = 0; a < kLightMaxNum; a++) {
				theLights[a] = new CoreLight();
			}
			lightListNum = 0;
			closestNumLights = 0;
			disableCount = 0;
			disableMemNumLights = 0;

			attentuationIndex = 0;
			attentuationScale = 1;
			attentuationFactorLinear = 1;
			attentuationFactorSquared = 1;

			reset();
		}

		/// <summary>
		/// If no more lights are listed than may be chosen, all enabled lights are taken in index
		/// order without ranking. Otherwise each enabled light is scored by distance minus reach
		/// times the current attenuation scale and insertion-sorted, keeping the lowest maxLights
		/// scores. With maxLights 2 and scores 5, 3, 4 the list goes [0], then [1,0], then [1,2].
		/// </summary>
		private int chooseLights(
			int[] chosenLights, int maxLights, double locX, double locY, double locZ
		) {
			int numChoices = 0;
			// Clamped because chosenLights and sortedDistances hold only kShaderMaxLights slots.
			if (maxLights > kShaderMaxLights) {
				maxLights = kShaderMaxLights;
			}
			if (lightListNum <= maxLights) {
				for (int a = 0; a < lightListNum; a++) {
					if (theLights[a].enabled) {
						chosenLights[numChoices++] = a;
					}
				}
				return numChoices;
			}
			double[] sortedDistances = new double[kShaderMaxLights];
			for (int a = 0; a < lightListNum; a++) {
				if (theLights[a].enabled) {
					double dx = theLights[a].position.x - locX;
					double dy = theLights[a].position.y - locY;
					double dz = theLights[a].position.z - locZ;
					// The variable holds the plain distance, since the square root is taken.
					double distanceSquared = Math.Sqrt ((dx * dx) + (dy * dy) + (dz * dz));
					distanceSquared -= theLights[a].reach * attentuationScale;
					int b;
					for (b = 0; b < numChoices; b++) {
						// Using <= places a new light ahead of an earlier one with an equal score.
						if (distanceSquared <= sortedDistances[b]) {
							break;
						}
					}
					// b equal to maxLights means it scored worse than every kept light, so it is
					// dropped.
					if (b < maxLights) {
						// Once the list is full the count stays put and the shift pushes the last
						// entry off.
						if (numChoices < maxLights) {
							numChoices++;
						}
						for (int c = numChoices - 1; c > b; c--) {
							chosenLights[c] = chosenLights[c - 1];
							sortedDistances[c] = sortedDistances[c - 1];
						}
						chosenLights[b] = a;
						sortedDistances[b] = distanceSquared;
					}
				}
			}
			return numChoices;
		}

		public void dispose() {
			if (theLights != null) {
				for (int i = 0; i < kLightMaxNum; i++) {
					theLights[i].dispose();
					theLights[i] = null;
				}
				theLights = null;
			}
		}

		/// <summary>
		/// Doesn't touch the attenuation scale stack or disableCount.
		/// </summary>
		public void reset() {
			disableMemNumLights = 0;
			lightListNum = 0;
			for (int i = 0; i < kLightMaxNum; i++) {
				theLights[i].reset();
			}
		}

		public void applyCamera(CoreRender renderEngine) {
			for (int i = 0; i < lightListNum; i++) {
				theLights[i].applyCamera(renderEngine);
			}
		}

		/// <summary>
		/// Pushes the current scale and multiplies in the new one; set(2) then set(3) gives scale
		/// 6, linear factor 1/6, squared 1/36, and one restore returns to 2.
		/// </summary>
		public void attenuationSetScale(double scaleFactor) {
			attenuationScales[attentuationIndex++] = attentuationScale;
			attentuationScale *= scaleFactor;
			attentuationFactorLinear = 1.0 / attentuationScale;
			attentuationFactorSquared = attentuationFactorLinear * attentuationFactorLinear;
		}

		public void attenuationRestoreScale() {
			// Must pair with an earlier attenuationSetScale; restoring at depth zero indexes -1
			// and throws.
			attentuationScale = attenuationScales[--attentuationIndex];
			attentuationFactorLinear = 1.0 / attentuationScale;
			attentuationFactorSquared = attentuationFactorLinear * attentuationFactorLinear;
		}

		public void setLightSource(
			int lightIndex,
			double locX, double locY, double locZ, double reach,
			float[] diffuseColor,
			float[] specularColor
		) {
			theLights[lightIndex].setLightSource(locX, locY, locZ, reach, diffuseColor, specularColor);
			// Setting index 4 first makes lightListNum 5; lights 0 to 3 are then scanned but stay
			// disabled until set.
			if (lightIndex >= lightListNum) {
				lightListNum = lightIndex + 1;
			}
		}

		public void setLightAttenuation(
			int lightIndex,
			double constant, double linear, double quadratic,
			double scaleFactor
		) {
			// Divides by both the nested scale and the call's factor; with scale 2 and factor 4
			// the linear term is /8 and the quadratic /64.
			double scale = 1.0 / (attentuationScale * scaleFactor);
			double scale2 = scale * scale;
			theLights[lightIndex].setLightAttenuation(constant, linear * scale, quadratic * scale2);
		}

		public void setLightAttenuation(
			int lightIndex, double constant, double linear, double quadratic
		) {
			theLights[lightIndex].setLightAttenuation(
				constant, linear * attentuationFactorLinear, quadratic * attentuationFactorSquared
			);
		}

		public void setLightSpotlight(
			int lightIndex,
			double x, double y, double z, double cutoffAngle, double exponent
		) {
			theLights[lightIndex].setLightSpotlight(x, y, z, cutoffAngle, exponent);
		}

		public void setLightSpotlightOff(int lightIndex) {
			theLights[lightIndex].setLightSpotlightOff();
		}

		/// <summary>
		/// Rebuilds the shader arrays from the last chosen list only when the flag changes.
		/// Disabling a chosen light removes it at once, but a newly enabled light appears only
		/// after the next setLightsForLocation.
		/// </summary>
		public void setLightEnabled(
			int lightIndex,
			bool enabled
		) {
			CoreLight theLight = theLights[lightIndex];
			if (theLight.enabled != enabled) {
				theLight.enabled = enabled;
				setChosenLights(closestLights, closestNumLights);
			}
		}

		/// <summary>
		/// Calls nest: true, true, false still leaves lighting off, and the second false restores
		/// the remembered count.
		/// </summary>
		public void disableAllLighting(
			bool disabled
		) {
			if (disabled) {
				if (disableCount == 0) {
					disableMemNumLights = lightShaderNum;
				}
				lightShaderNum = 0;
				disableCount++;
			} else {
				if (--disableCount == 0) {
					lightShaderNum = disableMemNumLights;
				}
			}
		}

		public void setLightsForLocation(
			int maxLights, double locX, double locY, double locZ
		) {
			closestNumLights = chooseLights(closestLights, maxLights, locX, locY, locZ);
			setChosenLights(closestLights, closestNumLights);
		}

		/// <summary>
		/// Ranks lights against the origin.
		/// </summary>
		public void setLightsForLocation(int maxLights) {
			closestNumLights = chooseLights(closestLights, maxLights, 0.0, 0.0, 0.0);
			setChosenLights(closestLights, closestNumLights);
		}

		/// <summary>
		/// Disabled entries are skipped and the rest packed contiguously, so lightShaderNum counts
		/// only enabled lights; d indexes the one-float-per-light arrays.
		/// </summary>
		public void setChosenLights(int[] chosenLights, int numLights) {
			CoreLight theLight;
			lightShaderNum = numLights;
			int d = 0; // Index into the per-light shader arrays
			int indexIntoShaderLight = 0;
			for (int a = 0; a < numLights; a++) {
				int index = chosenLights[a];
				theLight = theLights[index];
				if (theLight.enabled == false) {
					lightShaderNum--;
					continue;
				}
				lightShaderPosition[indexIntoShaderLight] = (float)theLight.mvPosition.x;
				lightShaderPosition[indexIntoShaderLight + 1] = (float)theLight.mvPosition.y;
				lightShaderPosition[indexIntoShaderLight + 2] = (float)theLight.mvPosition.z;
				lightShaderAttenuation[indexIntoShaderLight] = (float)theLight.mvAttenuation.x;
				lightShaderAttenuation[indexIntoShaderLight + 1] = (float)theLight.mvAttenuation.y;
				lightShaderAttenuation[indexIntoShaderLight + 2] = (float)theLight.mvAttenuation.z;
				lightShaderDiffuse[indexIntoShaderLight] = theLight.diffuseColor[0];
				lightShaderDiffuse[indexIntoShaderLight + 1] = theLight.diffuseColor[1];
				lightShaderDiffuse[indexIntoShaderLight + 2] = theLight.diffuseColor[2];
				lightShaderSpecular[indexIntoShaderLight] = theLight.specularColor[0];
				lightShaderSpecular[indexIntoShaderLight + 1] = theLight.specularColor[1];
				lightShaderSpecular[indexIntoShaderLight + 2] = theLight.specularColor[2];
				lightShaderSpotDir[indexIntoShaderLight] = (float)theLight.mvSpotDir.x;
				lightShaderSpotDir[indexIntoShaderLight + 1] = (float)theLight.mvSpotDir.y;
				lightShaderSpotDir[indexIntoShaderLight + 2] = (float)theLight.mvSpotDir.z;
				lightShaderSpotCosCutoff[d] = (float)theLight.spotCosCutoff;
				lightShaderSpotExponent[d] = (float)theLight.spotExponent;
				d++;
				indexIntoShaderLight += 3;
			}
			// While lighting is disabled the new count is stored for restoration and the shader
			// count is kept at 0.
			if (disableCount != 0) {
				disableMemNumLights = lightShaderNum;
				lightShaderNum = 0;
			}
		}

		/// <summary>
		/// Moves world positions only; the mv positions follow at the next applyCamera.
		/// </summary>
		public void offsetLights(
			CoreCamera theCamera, double offsetX, double offsetY, double offsetZ
		) {
			for (int a = 0; a < lightListNum; a++) {
				theLights[a].position.x += offsetX;
				theLights[a].position.y += offsetY;
				theLights[a].position.z += offsetZ;
			}
		}

	}
}
