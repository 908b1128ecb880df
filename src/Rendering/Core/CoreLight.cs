/*
 * Holds one light's world-space settings (position, attenuation coefficients, RGB colours,
 * spotlight direction, cutoff and exponent) next to view-space copies prefixed mv. The setLight
 * methods write only the world-space values. applyCamera derives the mv values from the engine's
 * active camera, and CoreLighting later reads the mv values into its shader arrays. A spotExponent
 * of zero marks the spotlight as off.
 */
using System;

using Rendering.Mathe;

namespace Rendering.Core {
	public class CoreLight {
		/// <summary>
		/// Written by applyCamera; stale until it runs after the world values change.
		/// </summary>
		public MathVec3 mvPosition;
		public MathVec3 mvAttenuation;
		public MathVec3 mvSpotDir;

		public MathVec3 position;
		public MathVec3 attenuation;
		/// <summary>
		/// Three-element RGB arrays, filled element by element by setLightSource.
		/// </summary>
		public float[] diffuseColor;
		public float[] specularColor;
		public MathVec3 spotDir;
		public double spotCosCutoff;
		public double spotExponent;
		public double reach;
		public bool enabled;

		public CoreLight() {
			mvPosition = new MathVec3();
			mvAttenuation = new MathVec3();
			mvSpotDir = new MathVec3();

			position = new MathVec3();
			// Constant term 1 with no linear or quadratic falloff.
			attenuation = new MathVec3(1, 0, 0);
			diffuseColor = new float[3];
			specularColor = new float[3];
			spotDir = new MathVec3();
			spotCosCutoff = 0;
			spotExponent = 0;
			enabled = false;
		}

		public void dispose() {
			if (mvPosition != null) {
				mvPosition = null;
			}
			if (mvAttenuation != null) {
				mvAttenuation = null;
			}
			if (mvSpotDir != null) {
				mvSpotDir = null;
			}
			if (position != null) {
				position = null;
			}
			if (attenuation != null) {
				attenuation = null;
			}
			if (spotDir != null) {
				spotDir = null;
			}
			if (diffuseColor != null) {
				diffuseColor = null;
			}
			if (specularColor != null) {
				specularColor = null;
			}
		}

		/// <summary>
		/// Leaves position, colours, reach and spot direction and cutoff untouched.
		/// </summary>
		public void reset() {
			attenuation.x = 1;
			attenuation.y = 0;
			attenuation.z = 0;
			spotExponent = 0;
			enabled = false;
		}

		public void applyCamera(CoreRender renderEngine) {
			CoreCamera coreCamera = renderEngine.activeCamera;
			// Derives mvPosition from position through the camera's environment modelview matrix.
			coreCamera.envModelviewMatrix.multiplyVector3(mvPosition, position);
			mvAttenuation.x = attenuation.x;
			// Linear and quadratic terms are rescaled to render units; with renderScale 512 that
			// is ×1/512 and ×1/262144.
			mvAttenuation.y = attenuation.y * renderEngine.renderScaleLinear;
			mvAttenuation.z = attenuation.z * renderEngine.renderScaleSquared;
			// The spot direction is only transformed while a spotlight is active.
			if (spotExponent != 0.0) {
				coreCamera.transformNormal(mvSpotDir, spotDir, true);
			}
		}

		/// <summary>
		/// Also marks the light enabled.
		/// </summary>
		public void setLightSource(
			double locX, double locY, double locZ, double reach,
			float[] diffuse, float[] specular
		) {
			position.set(locX, locY, locZ);
			diffuseColor[0] = diffuse[0];
			diffuseColor[1] = diffuse[1];
			diffuseColor[2] = diffuse[2];
			specularColor[0] = specular[0];
			specularColor[1] = specular[1];
			specularColor[2] = specular[2];
			this.reach = reach;
			enabled = true;
		}

		public void setLightAttenuation(
			double constant, double linear, double quadratic, double scaleFactor
		) {
			// scaleFactor 2 halves the linear term and quarters the quadratic one, matching
			// distances measured in units twice as large.
			double scale = 1.0 / scaleFactor;
			double scale2 = scale * scale;
			attenuation.x = constant;
			attenuation.y = linear * scale;
			attenuation.z = quadratic * scale2;
		}

		public void setLightAttenuation(
			double constant, double linear, double quadratic
		) {
			attenuation.x = constant;
			attenuation.y = linear;
			attenuation.z = quadratic;
		}

		public void setLightSpotlight(
			double x, double y, double z, double cutoffAngle, double exponent
		) {
			// Exponent 0 means the spotlight is off, and the direction and angle are ignored.
			if (exponent == 0) {
				spotExponent = exponent;
				spotCosCutoff = 0;
				spotDir.x = 0;
				spotDir.y = 0;
				spotDir.z = 0;
				return;
			}
			// The cutoff is given in degrees and stored as its cosine; 60 becomes 0.5.
			spotCosCutoff = Math.Cos (cutoffAngle / 180.0 * Math.PI);
			spotExponent = exponent;
			spotDir.x = x;
			spotDir.y = y;
			spotDir.z = z;
		}

		public void setLightSpotlightOff() {
			spotExponent = 0;
			spotCosCutoff = 0;
			spotDir.x = 0;
			spotDir.y = 0;
			spotDir.z = 0;
		}

	}
}
