/*
 * Keeps one persisted baseline float and reports how far each sample lies from it, while moving
 * the baseline toward the sample through ExtraMath.Lerp with the given rate. The two public entry
 * points differ only in whether that difference is taken against the baseline before or after the
 * move.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Persistence;


namespace Telmetra.StarDynasties.Engine {
	internal class AdaptedValue : IPersistable {
		internal enum Mode {
			Normal,
			SameSign
		}

		[PersistableField]
		private float BaselineValue;

		public override string ToString() {
			return this.BaselineValue.ToString("n3");
		}

		/// <summary>
		/// The baseline moves first, so the result compares the sample against the already-updated
		/// baseline. AdaptAndSample uses the old baseline instead.
		/// </summary>
		public float SampleAndAdapt(float sampleValue, float adaptationRate, Mode adaptationMode, float minAbsRatio = 0) {
			this.Sample(sampleValue, adaptationRate);
			return this.Adapt(sampleValue, adaptationMode, minAbsRatio);
		}

		public float AdaptAndSample(float sampleValue, float adaptationRate, Mode adaptationMode, float minAbsRatio = 0) {
			float ret = this.Adapt(sampleValue, adaptationMode, minAbsRatio);
			this.Sample(sampleValue, adaptationRate);
			return ret;
		}

		private void Sample(float sampleValue, float adaptationRate) {
			this.BaselineValue = ExtraMath.Lerp(this.BaselineValue, sampleValue, adaptationRate);
		}

		private float Adapt(float sampleValue, Mode adaptationMode, float minAbsRatio) {
			// SameSign keeps the result on the sample's side of zero, no larger than the sample
			// and at least minAbsRatio times it. For example, sample 5, baseline 8 and ratio 0.2
			// give Min(5, -3) = -3, then Max(1, -3) = 1.
			if (adaptationMode == Mode.SameSign) {
				if (sampleValue == 0) {
					return 0;
				} else if (sampleValue < 0) {
					//Never adapt us over 0 but at most to -|minAbsRatio|.
					return Math.Min(minAbsRatio * sampleValue, Math.Max(sampleValue, sampleValue - this.BaselineValue));
				} else {
					//Never adapt us under 0 but at least to |minAbsRatio|.
					return Math.Max(minAbsRatio * sampleValue, Math.Min(sampleValue, sampleValue - this.BaselineValue));
				}
			} else {
				return sampleValue - this.BaselineValue;
			}
		}
	}
}
