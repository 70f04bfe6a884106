/*
 * Supplies WPF ImageSource icons and preview pictures for dental parts, part types, preparation
 * lines, blank types, connectors, sinter pins, part tags, fixtures, machines and environments.
 * Most methods first look for a stored image file or an in-memory cache entry. When none is found,
 * they render a screenshot with a lazily created ModelViewControl and write it back as PNG so the
 * next call finds it. Each kind of screenshot has its own static control. CloseDown should run at
 * shutdown to destroy them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Sylenix.Dental;

using fmWPFApp.Controls;

using fmWPFBase.Converter;
using fmWPFBase.Image;

using fmUtilities;

using ImageConverter = fmWPFBase.Converter.ImageConverter;


namespace bridaLia.AppLogic
{
	/// <summary>
	/// Holds only static members, so every caller shares the same user-type icon cache and the same
	/// rendering controls.
	/// </summary>
	public class ObjectImages
	{
		// ################# internal members #################
		// to hold images for user defined part types
		private static Dictionary<UserPartType, ImageSource> mUserPartTypeImages = null;

		// ModelViews used for screenshot creation
		private static ModelViewControl modelViewLoadPart = null;
		private static ModelViewControl modelViewPart = null;
		/// <summary>
		/// Each control below is created on first use by its matching Get method and is torn down
		/// only in CloseDown.
		/// </summary>
		private static ModelViewControl modelViewBlankType = null;
		private static ModelViewControl modelViewConnector = null;
		private static ModelViewControl modelViewScrewChannelConnector = null;
		private static ModelViewControl modelViewSinterPin = null;
		private static ModelViewControl modelViewPartTag = null;
		private static ModelViewControl modelViewFixture = null;


		// ################# const and static methods #################
		public static void CloseDown()
		{
			// destroy all modelviews
			modelViewPart?.Destroy();
			modelViewLoadPart?.Destroy();
			modelViewBlankType?.Destroy();
			modelViewFixture?.Destroy();

			// The four controls that render from parameter objects get ReleaseParts before
			// Destroy. The other four are only destroyed.
			if (modelViewConnector != null)
			{
				modelViewConnector.ReleaseParts();
				modelViewConnector.Destroy();
			}
			
			if (modelViewScrewChannelConnector != null)
			{
				modelViewScrewChannelConnector.ReleaseParts();
				modelViewScrewChannelConnector.Destroy();
			}

			if (modelViewSinterPin != null)
			{
				modelViewSinterPin.ReleaseParts();
				modelViewSinterPin.Destroy();
			}
			
			if (modelViewPartTag != null)
			{
				modelViewPartTag.ReleaseParts();
				modelViewPartTag.Destroy();
			}
		}


		public static ImageSource GetStatusImage(NestedPart nPart)
		{
			if (nPart == null)
				return null;

			// get the image name
			string imgName = string.Empty;

			// Order matters: NOT_SET, SET and PROBLEM are tested first. Only other statuses reach
			// the lock checks, where a system lock wins over existing tool paths. For example, a
			// part with both a system lock and tool paths shows "locked_system".
			if (nPart.ProcessStatus == ProcessStatus.NOT_SET)
			{
				imgName = "notSet";
			}
			else if (nPart.ProcessStatus == ProcessStatus.SET)
			{
				imgName = "set";
			}
			else if (nPart.ProcessStatus == ProcessStatus.PROBLEM)
			{
				imgName = "problem";
			}
			else if (nPart.GetSystemLocked())
			{
				imgName = "locked_system";
			}
			else if (nPart.GetToolPathsExist())
			{
				imgName = "locked_calc";
			}
			else
			{
				imgName = "locked";
			}

			if (!string.IsNullOrEmpty(imgName))
				return ImageConverter.ConvertImage(imgName);

			return null;
		}


		public static ImageSource GetTypeImage(IPartType iPType)
		{
			// Uses the default size 32 and the positive (non-negative) variant.
			return GetTypeImage(iPType, 32d, false);
		}

		public static ImageSource GetTypeImage(IPartType iPType, bool preferNegative)
		{
			return GetTypeImage(iPType, 32d, preferNegative);
		}

		public static ImageSource GetTypeImage(IPartType iPType, double dim, bool preferNegative)
		{
			if (iPType == null)
				return null;

			// Starts as Coping, so a user type whose base cannot be resolved still ends with the
			// coping icon.
			ImageSource img = null;
			PartType pType = PartType.Coping();

			if ((iPType != null) && (iPType is UserPartType))
			{
				try
				{
					// try to return image for user defined part type
					UserPartType userPType = iPType as UserPartType;

					// The icon cache is created on first use of a user-defined part type and is
					// never cleared in this class.
					if (mUserPartTypeImages == null)
						mUserPartTypeImages = new Dictionary<UserPartType, ImageSource>();

					// A cached non-null entry is returned at once, with no new bitmap conversion.
					if (mUserPartTypeImages.TryGetValue(userPType, out img))
					{
						if (img != null)
							return img;
					}

					Bitmap bmp = userPType.Icon;
					if (bmp != null)
					{
						// transform bitmap to ImageSource

						using (MemoryStream stream = new MemoryStream())
						{
							// Converts the GDI+ bitmap into a WPF BitmapImage by round-tripping it
							// through an in-memory PNG. The stream is rewound so the decoder reads
							// from the start.
							bmp.Save(stream, ImageFormat.Png);
							stream.Position = 0;

							BitmapImage bmpImg = new BitmapImage();
							bmpImg.BeginInit();
							// Decoding at the bitmap's own height keeps the icon at its native
							// pixel size.
							bmpImg.DecodePixelHeight = bmp.Height;
							bmpImg.StreamSource = stream;
							// OnLoad makes EndInit read the whole stream, which is required
							// because the stream is disposed when the using block ends.
							bmpImg.CacheOption = BitmapCacheOption.OnLoad;
							bmpImg.EndInit();
							// Freezing makes the image immutable, so it can be shared through the
							// cache and used from other threads.
							bmpImg.Freeze();

							// Only successful conversions are stored. A user type without an Icon
							// is not cached, and its next call goes through the base-type lookup
							// again.
							mUserPartTypeImages.Add(userPType, bmpImg);
							return bmpImg;
						}
					}
				}
				catch (Exception)
				{
				}
				finally
				{
					// set base part type to original part type from part type action handler
					iPType = UserPartType.FromPartTypeString(iPType.BaseIdentifierString);

					// The finally block runs on every exit, including the early returns and a
					// swallowed exception. Its result only matters when no user icon was returned.
					// It then maps the user type to its base PartType so the built-in icon table
					// below can be used.
					if (iPType != null)
					{
						if ((iPType != null) && (iPType is PartType))
						{
							pType = iPType as PartType;
						}
					}
				}
			}
			else
			{
				// A part type that is neither a UserPartType nor a PartType gives null here, falls
				// through every comparison and gets the coping icon.
				pType = iPType as PartType;
			}

			string imgName = string.Empty;

			// get image file base name
			if (pType == PartType.Coping())
			{
				imgName = "icon_coping";
			}

			// A Coping value passes the check above and then reaches the final else, which assigns
			// the same name.
			if (pType == PartType.CopingFine())
			{
				imgName = "icon_copingfine";
			}
			else if (pType == PartType.CopingBridge())
			{
				imgName = "icon_coping_bridge";
			}
			else if (pType == PartType.Crown())
			{
				imgName = "icon_crown";
			}
			else if (pType == PartType.CrownBridge())
			{
				imgName = "icon_crown_bridge";
			}
			else if (pType == PartType.Telescope())
			{
				imgName = "icon_telescope";
			}
			else if (pType == PartType.Abutment())
			{
				imgName = "icon_abutment";
			}
			else if (pType == PartType.AbutmentCrown())
			{
				imgName = "icon_abutmentcrown";
			}
			else if (pType == PartType.AbutmentBridge())
			{
				imgName = "icon_abutment_bridge";
			}
			else if (pType == PartType.AbutmentCrownBridge())
			{
				imgName = "icon_abutmentcrown_bridge";
			}
			else if (pType == PartType.Onlay())
			{
				imgName = "icon_onlay";
			}
			else if (pType == PartType.OnlayCrown())
			{
				imgName = "icon_onlaycrown";
			}
			else if (pType == PartType.Overpress())
			{
				imgName = "icon_overpress";
			}
			else if (pType == PartType.OnlayBridge())
			{
				imgName = "icon_inlaycoping_bridge";
			}
			else if (pType == PartType.OnlayCrownBridge())
			{
				imgName = "icon_inlaycrown_bridge";
			}
			else if (pType == PartType.Test())
			{
				// Test and Bitesplint share one icon.
				imgName = "icon_bitesplint";
			}
			else if (pType == PartType.Bitesplint())
			{
				imgName = "icon_bitesplint";
			}
			else if (pType == PartType.Model())
			{
				imgName = "icon_model";
			}
			else if (pType == PartType.ModelStump())
			{
				imgName = "icon_modelstump";
			}
			else if (pType == PartType.LowerDenture())
			{
				imgName = "icon_lowerdenture";
			}
			else if (pType == PartType.UpperDenture())
			{
				imgName = "icon_upperdenture";
			}
			else if (pType == PartType.BitesplintTooth())
			{
				imgName = "icon_AnatomicalBitespint";
			}
			else if (pType == PartType.LowerPartial())
			{
				imgName = "icon_LowerPartial";
			}
			else if (pType == PartType.VeneerBridge())
			{
				imgName = "icon_MarylandBridge";
			}
			else if (pType == PartType.ReducedAbutmentCrown())
			{
				imgName = "icon_ReducedAbutmentCrown";
			}
			else if (pType == PartType.ReducedAbutmentCrownBridge())
			{
				imgName = "icon_ReducedAbutmentCrownBridge";
			}
			else if (pType == PartType.SecondaryTelescope())
			{
				imgName = "icon_SecondaryTelescope";
			}
			else if (pType == PartType.SecondaryTelescopeBridge())
			{
				imgName = "icon_SecondaryTelescopeBridge";
			}
			else if (pType == PartType.ThimbleBridge())
			{
				imgName = "icon_ThimbleBridge";
			}
			else if (pType == PartType.UpperPartial())
			{
				imgName = "icon_UpperPartial";
			}
			else if (pType == PartType.Veneer())
			{
				imgName = "icon_veneer";
			}
			else
			{
				// Any unlisted part type falls back to the coping icon.
				imgName = "icon_coping";
			}

			string imgPath = imgName;

			if (preferNegative)
				imgPath += "_neg";

			// The resource name is base name, optional "_neg", then the size. For example, Crown
			// with dim 32 and preferNegative true gives "icon_crown_neg_32". The double is
			// formatted with string.Format, so 32d becomes "32".
			imgPath += string.Format("_{0}", dim);

			img = null;

			if (!string.IsNullOrEmpty(imgPath))
			{
				img = ImageConverter.ConvertImage(imgPath);

				if (img != null)
					return img;
			}

			// imgpath not found
			// try again without "_neg"

			imgPath = imgName;

			imgPath += string.Format("_{0}", dim);

			img = null;

			if (!string.IsNullOrEmpty(imgPath))
			{
				img = ImageConverter.ConvertImage(imgPath);

				if (img != null)
					return img;
			}

			// Reached when neither name resolves to an image, so callers must handle null.
			return null;
		}

		public static NestedPart LoadPart(string partFile)
		{
			// Every call loads into the same shared control and returns that control's NestedPart.
			if (modelViewLoadPart == null)
			{
				modelViewLoadPart = new ModelViewControl();
			}

			modelViewLoadPart.SetPart(partFile);

			return modelViewLoadPart.NestedPart;
		}

		public static ImageSource GetPartImage(string partFile)
		{
			string customImage = string.Empty;

			// set file path for image file with the same name in the same directory

			if (!string.IsNullOrEmpty(partFile))
			{
				// Derives the sidecar image name. For example, "C:\parts\a.prt" gives
				// "C:\parts\a_hdimg.png". A null, empty or directory-less path leaves customImage
				// empty, so no file is read or written.
				string dirPath = Path.GetDirectoryName(partFile);

				string fileName = Path.GetFileNameWithoutExtension(partFile);

				if (!string.IsNullOrEmpty(dirPath) && !string.IsNullOrEmpty(fileName))
				{
					customImage = Path.Combine(dirPath, fileName + "_hdimg.png");
				}
			}

			// check if valid custom screenshot file exists

			if (!string.IsNullOrEmpty(customImage)
			    && File.Exists(customImage)
			    && (File.GetLastWriteTime(partFile) < File.GetLastWriteTime(customImage)))
			{
				// file is still up to date

				BitmapImage bmpImg = new BitmapImage();
				// Reached only when the sidecar file is newer than the part file. Otherwise the
				// part changed after the picture was taken, and a new one is rendered.
				bmpImg.BeginInit();
				bmpImg.UriSource = new Uri(customImage, UriKind.Absolute);
				// OnLoad reads the file completely at EndInit, so the file is not held open and
				// can be overwritten by a later re-render.
				bmpImg.CacheOption = BitmapCacheOption.OnLoad;
				bmpImg.EndInit();
				bmpImg.Freeze();

				return bmpImg;
			}

			// no custom image file found
			// create a new image

			if (modelViewPart == null)
			{
				// The screenshot is rendered even when customImage is empty. It is just not saved.
				modelViewPart = new ModelViewControl(true);
			}

			ImageSource screenshot = modelViewPart.CreateScreenshotFromPartFile(partFile);

			// save a copy of the image as file

			if ((screenshot != null) && !string.IsNullOrEmpty(customImage))
			{
				string dirPath = Path.GetDirectoryName(customImage);

				// Creates the target folder if needed before writing the PNG.
				if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath))
				{
					Directory.CreateDirectory(dirPath);
				}

				BitmapSource bmpScreenShot = screenshot as BitmapSource;

				if (bmpScreenShot != null)
				{
					// FileMode.Create overwrites an outdated sidecar file. Only BitmapSource
					// screenshots can be encoded, and other ImageSource types are returned without
					// saving.
					using (var fileStream = new FileStream(customImage, FileMode.Create))
					{
						var encoder = new PngBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(bmpScreenShot));
						encoder.Save(fileStream);
					}
				}
			}

			return screenshot;
		}

		public static ImageSource GetPreparationLineTypeImage(PrepLineType prepLineType)
		{
			// Preparation-line icons default to size 24.
			return GetPreparationLineTypeImage(prepLineType, 24);
		}

		public static ImageSource GetPreparationLineTypeImage(PrepLineType prepLineType, double dim)
		{
			return GetPreparationLineTypeImage(prepLineType, dim, false);
		}

		public static ImageSource GetPreparationLineTypeImage(PrepLineType prepLineType, bool prefNeg)
		{
			return GetPreparationLineTypeImage(prepLineType, 24, prefNeg);
		}

		/// <summary>
		/// The size is truncated to int, so dim 24.9 and the default CAP type give "prep_cap_24".
		/// Choosing the negative variant is left to ImageHandler.GetImage through prefNeg.
		/// </summary>
		public static ImageSource GetPreparationLineTypeImage(PrepLineType prepLineType, double dim, bool prefNeg)
		{
			string imgName = string.Empty;

			// get image file base name
			switch (prepLineType)
			{
				case PrepLineType.CAP: imgName = "prep_cap"; break;
				case PrepLineType.ONLAY: imgName = "prep_onlay"; break;
				case PrepLineType.ABUTMENT_BASE: imgName = "prep_abutmentbase"; break;
				case PrepLineType.ABUTMENT_EMERGENCE: imgName = "prep_emergence"; break;
				case PrepLineType.TOOTH_POCKETS: imgName = "prep_tootpockets"; break;
				case PrepLineType.USER_DEFINED: imgName = "prep_userdefined"; break;
				// Unknown preparation line types use the cap icon.
				default: imgName = "prep_cap"; break;
			}

			// get image path
			string imgPath = string.Format("{0}_{1}", imgName, (int)dim);

			return ImageHandler.GetImage(imgPath, prefNeg);
		}

		public static ImageSource GetBlankTypeImage(BlankType blankType)
		{
			if (blankType == null)
				return null;

			string configDBPath = string.Empty;

			// The cache folder comes from the "configdbpath" application property. If it is
			// missing, no cached file is read and blankName stays a bare name.
			AppGlobals appGlb = AppGlobals.Instance();

			if (appGlb != null)
			{
				configDBPath = ((Sylenix.Dental.Properties)appGlb).GetValue("configdbpath") as string;
			}

			string blankName = string.Format("btype_{0}", blankType.Name);
			// The blank type name may contain characters that are invalid in file names, so they
			// are stripped before it is used as a file name.
			blankName = PathUtil.RemoveIllegalPathChars(blankName);

			if (!string.IsNullOrEmpty(configDBPath))
			{
				string imgCachePath = Path.Combine(configDBPath, "blankTypeImages\\");

				if (Directory.Exists(imgCachePath))
				{
					// Looks up the stored image by the folder and the extension-less name.
					ImageSource cachedImg = ImageHandler.GetImageFromAbsPath(imgCachePath, blankName);

					if (cachedImg != null)
					{
						return cachedImg;
					}
				}
				else
				{
					// On first use the cache folder is created. Nothing can be cached yet, so
					// rendering follows.
					Directory.CreateDirectory(imgCachePath);
				}

				// From here on blankName is the full PNG path, for example
				// "<configdbpath>\blankTypeImages\btype_X.png", and it is used as the save target
				// below.
				blankName = Path.Combine(imgCachePath, blankName + ".png");
			}

			if (modelViewBlankType == null)
			{
				modelViewBlankType = new ModelViewControl();
			}

			// Renders on a dedicated control so blank type screenshots do not share a scene with
			// other screenshot kinds.
			ImageSource screenshot = modelViewBlankType.CreateScreenshotFromBlankType(blankType);

			if ((screenshot != null) && !string.IsNullOrEmpty(blankName))
			{
				string imgDirPath = Path.GetDirectoryName(blankName);

				if (!string.IsNullOrEmpty(imgDirPath) && !Directory.Exists(imgDirPath))
				{
					Directory.CreateDirectory(imgDirPath);
				}

				BitmapSource bmpScreenShot = screenshot as BitmapSource;

				if (bmpScreenShot != null)
				{
					using (var fileStream = new FileStream(blankName, FileMode.Create))
					{
						var encoder = new PngBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(bmpScreenShot));
						encoder.Save(fileStream);
					}
				}
			}

			return screenshot;
		}

		/// <summary>
		/// Renders directly from parameters with no file caching. The profile overload below adds
		/// caching around this.
		/// </summary>
		public static ImageSource GetConnectorImage(ConnectorProfileParams conParams, Material material)
		{
			if (conParams == null)
				return null;

			if (modelViewConnector == null)
			{
				modelViewConnector = new ModelViewControl(true);
			}

			return modelViewConnector.CreateScreenshotFromConnector(conParams, material);
		}

		public static ImageSource GetConnectorImage(ConnectorProfile profile)
		{
			if (profile == null)
				return null;

			// A user-specific preview file takes precedence whenever it exists. That path is then
			// used for both reading and rewriting the cache.
			string imgCache = profile.PreviewImageFilePath;
			string imgCacheUser = profile.PreviewImageUserFilePath;

			if (File.Exists(imgCacheUser))
				imgCache = imgCacheUser;

			if (File.Exists(imgCache))
			{
				// If the file exists but ImageCache returns null, the method falls through and
				// renders a new image, which overwrites the file.
				ImageSource cachedImage = ImageCache.GetImage(imgCache);

				if (cachedImage != null)
					return cachedImage;
			}

			// Only these profile fields are copied into the render parameters, so the cached
			// preview reflects just these values and the material.
			ConnectorProfileParams conParams = new ConnectorProfileParams();
			conParams.ShapeType = profile.ShapeType;
			conParams.Diameter = profile.Size;
			conParams.Width = profile.Width;
			conParams.Angle = profile.Angle;
			conParams.CutDepthPercentage = profile.CutDepthPercentage;
			conParams.CutSafetyDistToPart = profile.CutSafetyDistToPart;
			conParams.DistToPrep = profile.DistToPrep;

			ImageSource screenShot = GetConnectorImage(conParams, profile.Mat);

			if (!string.IsNullOrEmpty(imgCache))
			{
				string imgDirPath = Path.GetDirectoryName(imgCache);

				if (!string.IsNullOrEmpty(imgDirPath) && !Directory.Exists(imgDirPath))
				{
					Directory.CreateDirectory(imgDirPath);
				}

				BitmapSource bmpScreenShot = screenShot as BitmapSource;

				if (bmpScreenShot != null)
				{
					using (var fileStream = new FileStream(imgCache, FileMode.Create))
					{
						var encoder = new PngBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(bmpScreenShot));
						encoder.Save(fileStream);
					}
				}

				// Hands the new screenshot to ImageCache under the same path, so the next GetImage
				// call for this profile can be served without rendering. This also runs when the
				// screenshot is null or not a BitmapSource.
				ImageCache.ReplaceImage(imgCache, screenShot);
			}

			return screenShot;
		}

		public static ImageSource GetScrewChannelConnectorImage(ConnectorProfileParams conParams, Material material)
		{
			if (conParams == null)
				return null;

			if (modelViewScrewChannelConnector == null)
			{
				modelViewScrewChannelConnector = new ModelViewControl(true);
			}

			return modelViewScrewChannelConnector.CreateScreenshotFromScrewChannelConnector(conParams, material);
		}

		/// <summary>
		/// Follows the same cache-then-render-then-save flow as
		/// GetConnectorImage(ConnectorProfile), but uses the screw channel control and renderer.
		/// </summary>
		public static ImageSource GetScrewChannelConnectorImage(ConnectorProfile profile)
		{
			if (profile == null)
				return null;

			string imgCache = profile.PreviewImageFilePath;
			string imgCacheUser = profile.PreviewImageUserFilePath;

			if (File.Exists(imgCacheUser))
				imgCache = imgCacheUser;

			if (File.Exists(imgCache))
			{
				ImageSource cachedImage = ImageCache.GetImage(imgCache);

				if (cachedImage != null)
					return cachedImage;
			}

			ConnectorProfileParams conParams = new ConnectorProfileParams();
			conParams.ShapeType = profile.ShapeType;
			conParams.Diameter = profile.Size;
			conParams.Width = profile.Width;
			conParams.Angle = profile.Angle;
			conParams.CutDepthPercentage = profile.CutDepthPercentage;
			conParams.CutSafetyDistToPart = profile.CutSafetyDistToPart;
			conParams.DistToPrep = profile.DistToPrep;

			ImageSource screenShot = GetScrewChannelConnectorImage(conParams, profile.Mat);

			if (!string.IsNullOrEmpty(imgCache))
			{
				string imgDirPath = Path.GetDirectoryName(imgCache);

				if (!string.IsNullOrEmpty(imgDirPath) && !Directory.Exists(imgDirPath))
				{
					Directory.CreateDirectory(imgDirPath);
				}

				BitmapSource bmpScreenShot = screenShot as BitmapSource;

				if (bmpScreenShot != null)
				{
					using (var fileStream = new FileStream(imgCache, FileMode.Create))
					{
						var encoder = new PngBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(bmpScreenShot));
						encoder.Save(fileStream);
					}
				}

				ImageCache.ReplaceImage(imgCache, screenShot);
			}

			return screenShot;
		}

		public static ImageSource GetSinterPinImage(SinterPinProfileParams pinParams, Material material)
		{
			if (pinParams == null)
				return null;

			if (modelViewSinterPin == null)
			{
				modelViewSinterPin = new ModelViewControl(true);
			}

			return modelViewSinterPin.CreateScreenshotFromSinterPin(pinParams, material);
		}

		public static ImageSource GetSinterPinImage(SinterPinProfile profile)
		{
			if (profile == null)
				return null;

			string imgCache = profile.PreviewImageFilePath;
			string imgCacheUser = profile.PreviewImageUserFilePath;

			if (File.Exists(imgCacheUser))
				imgCache = imgCacheUser;

			if (File.Exists(imgCache))
			{
				ImageSource cachedImage = ImageCache.GetImage(imgCache);

				if (cachedImage != null)
					return cachedImage;
			}

			// Only size and angle feed the sinter pin preview, together with the profile material.
			SinterPinProfileParams pinParams = new SinterPinProfileParams();
			pinParams.Diameter = profile.Size;
			pinParams.Angle = profile.Angle;

			ImageSource screenShot = GetSinterPinImage(pinParams, profile.Mat);

			if (!string.IsNullOrEmpty(imgCache))
			{
				string imgDirPath = Path.GetDirectoryName(imgCache);

				if (!string.IsNullOrEmpty(imgDirPath) && !Directory.Exists(imgDirPath))
				{
					Directory.CreateDirectory(imgDirPath);
				}

				BitmapSource bmpScreenShot = screenShot as BitmapSource;

				if (bmpScreenShot != null)
				{
					using (var fileStream = new FileStream(imgCache, FileMode.Create))
					{
						var encoder = new PngBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(bmpScreenShot));
						encoder.Save(fileStream);
					}
				}

				ImageCache.ReplaceImage(imgCache, screenShot);
			}

			return screenShot;
		}

		public static ImageSource GetPartTagImage(TagParams tagParams)
		{
			if (tagParams == null)
				return null;

			if (modelViewPartTag == null)
			{
				modelViewPartTag = new ModelViewControl(true);
			}

			return modelViewPartTag.CreateScreenshotFromPartTag(tagParams);
		}

		public static ImageSource GetPartTagImage(TagProfile profile)
		{
			if (profile == null)
				return null;

			string imgCache = profile.PreviewImageFilePath;
			string imgCacheUser = profile.PreviewImageUserFilePath;

			if (File.Exists(imgCacheUser))
				imgCache = imgCacheUser;

			if (File.Exists(imgCache))
			{
				ImageSource cachedImage = ImageCache.GetImage(imgCache);

				if (cachedImage != null)
					return cachedImage;
			}

			// Font type, text height and outline closure are the only tag properties the preview
			// depends on.
			TagParams tagParams = new TagParams();
			tagParams.FontType = profile.FontType;
			tagParams.TextHeight = profile.TextHeight;
			tagParams.OutlineClosed = profile.OutlineClosed;

			ImageSource screenShot = GetPartTagImage(tagParams);

			if (!string.IsNullOrEmpty(imgCache))
			{
				string imgDirPath = Path.GetDirectoryName(imgCache);

				if (!string.IsNullOrEmpty(imgDirPath) && !Directory.Exists(imgDirPath))
				{
					Directory.CreateDirectory(imgDirPath);
				}

				BitmapSource bmpScreenShot = screenShot as BitmapSource;

				if (bmpScreenShot != null)
				{
					using (var fileStream = new FileStream(imgCache, FileMode.Create))
					{
						var encoder = new PngBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(bmpScreenShot));
						encoder.Save(fileStream);
					}
				}

				ImageCache.ReplaceImage(imgCache, screenShot);
			}

			return screenShot;
		}

		public static ImageSource GetSlotPosImage(FixtureType fixtureType, uint slotPos)
		{
			// Without a fixture type imgFile is null and null is returned. The uint slot is cast
			// to int unchecked, so values above int.MaxValue become negative.
			string imgFile = fixtureType?.SlotThumbnailFile((int)slotPos);

			if (string.IsNullOrEmpty(imgFile))
				return null;

			return ImageCache.GetImage(imgFile);
		}

		public static ImageSource GetEnvironmentImage(string machineName, string fixtureTypeName)
		{
			if (string.IsNullOrEmpty(machineName) || string.IsNullOrEmpty(fixtureTypeName))
				return null;

			string fixturesPath = string.Empty;

			AppGlobals appGlb = AppGlobals.Instance();

			if (appGlb != null)
			{
				fixturesPath = ((Sylenix.Dental.Properties)appGlb).GetValue("fixturespath") as string;
			}

			if (string.IsNullOrEmpty(fixturesPath))
				return null;

			// Environment images live in the "environmentImages" folder under the "fixturespath"
			// property. Without that folder there is no image at all.
			string envImagesPath = PathUtil.GetCombinedPath(fixturesPath, "environmentImages\\");
			if (!Directory.Exists(envImagesPath))
				return null;

			// check if machine and fixturetype related image is available
			string envImageName = string.Format("Environment\\env_{0}_{1}.png", machineName, fixtureTypeName);

			ImageSource img = ImageHandler.GetImageFromAbsPath(envImagesPath, envImageName);
			if (img != null)
				return img;

			// try to get default environment image
			envImageName = "env_default";

			// Falls back to a shared default image when no machine and fixture specific picture
			// exists.
			img = ImageHandler.GetImageFromAbsPath(envImagesPath, envImageName);
			if (img != null)
				return img;

			return null;
		}

		public static ImageSource GetMachineImage(string omaPath)
		{
			if (!string.IsNullOrEmpty(omaPath))
			{
				// Looks for a "thumbnail.png" in the given machine folder. If the path is empty or
				// has no thumbnail, the built-in "machine_big" image is used.
				ImageSource cachedImage = ImageHandler.GetImageFromAbsPath(omaPath, "thumbnail.png");

				if (cachedImage != null)
					return cachedImage;
			}

			return ImageHandler.GetImage("machine_big");
		}

		// creates automatically an image of the fixture type with corresponding directory for stored images
		public static ImageSource GetFixtureTypeImage(FixtureType fixtureType)
		{
			string thumbFile = fixtureType?.ThumbnailFile();

			if (string.IsNullOrEmpty(thumbFile))
				return null;

			// The thumbnail path comes from the fixture type, and an image already in ImageCache
			// is returned without rendering.
			ImageSource img = ImageCache.GetImage(thumbFile);

			if (img != null)
				return img;

			// check for "fixtureImages" directory and create if not existant

			string fixturesPath = string.Empty;

			AppGlobals appGlb = AppGlobals.Instance();

			if (appGlb != null)
			{
				fixturesPath = ((Sylenix.Dental.Properties)appGlb).GetValue("fixturespath") as string;
			}

			if (string.IsNullOrEmpty(fixturesPath))
				return null;

			string fixtureImgCachePath = Path.Combine(fixturesPath, "fixtureImages\\");

			if (!Directory.Exists(fixtureImgCachePath))
			{
				// A missing fixturespath property aborts the method with null before anything is
				// rendered.
				Directory.CreateDirectory(fixtureImgCachePath);
			}

			// Checked again after creation, so a folder that could not be created ends with null
			// instead of an attempted render.
			if (!Directory.Exists(fixtureImgCachePath))
				return null;

			// create an image

			if (modelViewFixture == null)
			{
				modelViewFixture = new ModelViewControl();
			}

			ImageSource screenshot = modelViewFixture.CreateScreenshotFromFixtureType(fixtureType);

			// save a copy of the image as file

			if ((screenshot != null) && !string.IsNullOrEmpty(thumbFile))
			{
				BitmapSource bmpScreenShot = screenshot as BitmapSource;

				if (bmpScreenShot != null)
				{
					// The screenshot is written to the fixture type's own thumbnail path, so the
					// next call can find it there.
					using (var fileStream = new FileStream(thumbFile, FileMode.Create))
					{
						var encoder = new PngBitmapEncoder();
						encoder.Frames.Add(BitmapFrame.Create(bmpScreenShot));
						encoder.Save(fileStream);
					}
				}
			}

			return screenshot;
		}
	}
}
