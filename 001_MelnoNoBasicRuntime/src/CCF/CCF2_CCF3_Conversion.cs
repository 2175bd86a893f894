/*
 * Builds CCF3 block objects from XML-form blocks, one new object per input block in the same
 * order, with the list pre-sized to the input count. The file-list overload hands back the very
 * instance it was given.
 */
namespace MelnoNo.BasicRuntime.CCF {
	using System;
	using System.Collections.Generic;

	internal static class CCF2_CCF3_Conversion {
		public static List<Shared.CCF3.CompactCityModelBlock> ConvertClasses(List<Shared.XML.CompactCityModelBlock> block_2) {
			List<Shared.CCF3.CompactCityModelBlock> block_3 = new List<Shared.CCF3.CompactCityModelBlock>(block_2.Count);
			foreach (Shared.XML.CompactCityModelBlock block_in_ccf2 in block_2) {
				Shared.CCF3.CompactCityModelBlock block_in_ccf3 = new Shared.CCF3.CompactCityModelBlock();
				block_in_ccf3.BlockMinY = block_in_ccf2.BlockMinY;
				block_in_ccf3.BlockMaxY = block_in_ccf2.BlockMaxY;
				block_in_ccf3.IndexX = block_in_ccf2.IndexX;
				// The XML block's Z index becomes the CCF3 Y index; the Y bounds are copied as
				// they are.
				block_in_ccf3.IndexY = block_in_ccf2.IndexZ;
				block_3.Add(block_in_ccf3);
			}
			return block_3;
		}

		public static Shared.XML.CompactCityModelFileList ConvertClasses(Shared.XML.CompactCityModelFileList fileList_2) {
			// No conversion is done here, so callers share one object with the input.
			return fileList_2;
		}
	}
}
