/*
 * Holds the key-value header of an Advanced Sub Station Alpha script. ReadSection matches each
 * line against fixed, case-sensitive key prefixes and trims the value into the matching field. Any
 * other non-blank line that doesn't start with ';' is kept in Unknown, in read order. ToString,
 * which WriteSection also uses, writes a fixed block of ';' lines and any Comments text. It then
 * writes each text key only when it is non-empty, the three numeric keys always, and the Unknown
 * lines last. ReadSection drops ';' lines, so the written comment block is never read back into a
 * field.
 */
using System;
using System.IO;

namespace Torralia.IO.Scripting.ASS
{
	public class ScriptInfoSection : Section
	{
		public ScriptInfoSection() : base("Script Info")
		{
			Clear();
		}

		public string Title{
			get { return vTitle; }
			set { vTitle = value; }
		}

		public string OriginalScript{
			get { return vOriginalScript; }
			set { vOriginalScript = value; }
		}

		public string OriginalTranslation{
			get { return vOriginalTranslation; }
			set { vOriginalTranslation = value; }
		}

		public string OriginalEditing{
			get { return vOriginalEditing; }
			set { vOriginalEditing = value; }
		}

		public string OriginalTiming{
			get { return vOriginalTiming; }
			set { vOriginalTiming = value; }
		}

		public string SynchPoint{
			get { return vSynchPoint; }
			set { vSynchPoint = value; }
		}

		public string ScriptUpdatedBy{
			get { return vScriptUpdatedBy; }
			set { vScriptUpdatedBy = value; }
		}

		public string UpdateDetails{
			get { return vUpdateDetails; }
			set { vUpdateDetails = value; }
		}

		public string ScriptType{
			get { return vScriptType; }
			set { vScriptType = value; }
		}

		public int PlayResX{
			get { return vPlayResX; }
			// Negative values are raised to 0 by EnsureAboveZero; default is 1024 by 576.
			set { vPlayResX = PNum.EnsureAboveZero(value); }
		}

		public int PlayResY{
			get { return vPlayResY; }
			set { vPlayResY = PNum.EnsureAboveZero(value); }
		}

		/// <summary>
		/// Clamped to 0..3: 7 stores 3 and -1 stores 0. ReadSection applies the same clamp to the
		/// value it reads.
		/// </summary>
		public int WrapStyle{
			get { return vWrapStyle; }
			set { vWrapStyle = PNum.MaxMin(value, 0, 3); }
		}

		/// <summary>
		/// Holds every line ReadSection couldn't match, trimmed, in read order; ToString writes
		/// them after WrapStyle.
		/// </summary>
		public string[] Unknown{
			get { return vUnknown; }
			set { vUnknown = value; }
		}

		public string Comments{
			get { return vComments; }
			set
			{
				string[] comArray;

				// Splits the text into lines, keeping line breaks and dropping empty pieces. It
				// then prefixes ';' to each piece that doesn't already start with one, so every
				// line is written as a script comment; e.g. "note" is stored as ";note".
				comArray = PString.SplitString(value, Environment.NewLine, TorraliaStringSplitOptions.KeepDelimiter | TorraliaStringSplitOptions.RemoveEmptySplitString);
				vComments = string.Empty;
				for(int i=0; i<comArray.Length; i++)
				{
					if(PString.SafeSubstring(comArray[i], 0, 1) != ";")
					{
						vComments = vComments + ";" + comArray[i];
					}
					else
					{
						vComments += comArray[i];
					}
				}
			}
		}

		public override void ReadSection(string line)
		{
			// Blank and ';' lines are dropped here, so comments in a file never end up in Comments
			// or Unknown.
			if(line.Trim() != string.Empty && PString.SafeSubstring(line, 0, 1) != ";")
			{
				// Each branch compares the line's first N characters with a key including its
				// colon, N being the key's length. The value is everything after that, trimmed:
				// "Title:  Demo " stores "Demo".
				if(PString.SafeSubstring(line, 0, 6) == "Title:")
				{
					vTitle = PString.SafeSubstring(line, 6).Trim();
				}
				else
				{
					if(PString.SafeSubstring(line, 0, 16) == "Original Script:")
					{
						vOriginalScript = PString.SafeSubstring(line, 16).Trim();
					}
					else
					{
						if(PString.SafeSubstring(line, 0, 21) == "Original Translation:")
						{
							vOriginalTranslation = PString.SafeSubstring(line, 21).Trim();
						}
						else
						{
							if(PString.SafeSubstring(line, 0, 17) == "Original Editing:")
							{
								vOriginalEditing = PString.SafeSubstring(line, 17).Trim();
							}
							else
							{
								if(PString.SafeSubstring(line, 0, 16) == "Original Timing:")
								{
									vOriginalTiming = PString.SafeSubstring(line, 16).Trim();
								}
								else
								{
									if(PString.SafeSubstring(line, 0, 12) == "Synch Point:")
									{
										vSynchPoint = PString.SafeSubstring(line, 12).Trim();
									}
									else
									{
										if(PString.SafeSubstring(line, 0, 18) == "Script Updated By:")
										{
											vScriptUpdatedBy = PString.SafeSubstring(line, 18).Trim();
										}
										else
										{
											if(PString.SafeSubstring(line, 0, 15) == "Update Details:")
											{
												vUpdateDetails = PString.SafeSubstring(line, 15).Trim();
											}
											else
											{
												if(PString.SafeSubstring(line, 0, 11) == "ScriptType:")
												{
													vScriptType = PString.SafeSubstring(line, 11).Trim();
												}
												else
												{
													if(PString.SafeSubstring(line, 0, 9) == "PlayResX:")
													{
														// If parsing fails TryParse leaves 0, which
														// EnsureAboveZero keeps, instead of keeping the
														// earlier value.
														int.TryParse(PString.SafeSubstring(line, 9).Trim(), out vPlayResX);
														vPlayResX = PNum.EnsureAboveZero(vPlayResX);
													}
													else
													{
														if(PString.SafeSubstring(line, 0, 9) == "PlayResY:")
														{
															int.TryParse(PString.SafeSubstring(line, 9).Trim(), out vPlayResY);
															vPlayResY = PNum.EnsureAboveZero(vPlayResY);
														}
														else
														{
															if(PString.SafeSubstring(line, 0, 10) == "WrapStyle:")
															{
																int.TryParse(PString.SafeSubstring(line, 10).Trim(), out vWrapStyle);
																vWrapStyle = PNum.MaxMin(vWrapStyle, 0, 3);
															}
															else
															{
																// Lines matching no key are kept, trimmed, so they
																// survive a later write; this includes known keys
																// written with different case or spacing.
																PArray.IncrementArray<string>(ref vUnknown);
																vUnknown[vUnknown.GetUpperBound(0)] = line.Trim();
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// ToString skips text keys that are empty, so keys cleared here are not written at all.
		/// </summary>
		public override void Clear()
		{
			vTitle = string.Empty;
			vOriginalScript = string.Empty;
			vOriginalTranslation = string.Empty;
			vOriginalEditing = string.Empty;
			vOriginalTiming = string.Empty;
			vSynchPoint = string.Empty;
			vScriptUpdatedBy = string.Empty;
			vUpdateDetails = string.Empty;
			vScriptType = "v4.00+";
			vPlayResX = 1024;
			vPlayResY = 576;
			vWrapStyle = 0;
			vUnknown = new string[0];
		}

		public override void WriteSection(StreamWriter sw)
		{
			// Uses Write rather than WriteLine, since ToString already ends every line with a
			// newline.
			sw.Write(this.ToString());
		}

		public override bool Empty()
		{
			// Always reports content, even after Clear, consistent with ToString always writing
			// the header, PlayResX, PlayResY and WrapStyle.
			return false;
		}

		public override object Clone()
		{
			// Memberwise copy: the copy refers to the same Unknown array object as the original,
			// while the string and int fields are independent values.
			return base.Clone();
		}

		public override string ToString()
		{
			string output;

			output = string.Empty;
			output = output + "[" + Name + "]" + Environment.NewLine;
			output = output + Environment.NewLine;
			output = output + "; Advanced Sub Station Alpha script" + Environment.NewLine;
			output = output + "; ----------------------------------" + Environment.NewLine;
			output = output + "; This script has been created with" + Environment.NewLine;
			output = output + "; TORRALIA - Subtitling Framework" + Environment.NewLine;
			output = output + "; http://subtitling.example" + Environment.NewLine;
			// Comments go after a separator line; the setter has already made each of its lines
			// start with ';'.
			if(vComments != string.Empty)
			{
				output = output + "; ----------------------------------" + Environment.NewLine + vComments;
			}
			output = output + Environment.NewLine;
			if(vTitle != string.Empty)
			{
				output = output + "Title: " + vTitle + Environment.NewLine;
			}
			if (vOriginalScript != string.Empty)
			{
				output = output + "Original Script: " + vOriginalScript + Environment.NewLine;
			}
			if (vOriginalTranslation != string.Empty)
			{
				output = output + "Original Translation: " + vOriginalTranslation + Environment.NewLine;
			}
			if (vOriginalEditing != string.Empty)
			{
				output = output + "Original Editing: " + vOriginalEditing + Environment.NewLine;
			}
			if (vOriginalTiming != string.Empty)
			{
				output = output + "Original Timing: " + vOriginalTiming + Environment.NewLine;
			}
			if (vSynchPoint != string.Empty)
			{
				output = output + "Synch Point: " + vSynchPoint + Environment.NewLine;
			}
			if (vScriptUpdatedBy != string.Empty)
			{
				output = output + "Script Updated By: " + vScriptUpdatedBy + Environment.NewLine;
			}
			if (vUpdateDetails != string.Empty)
			{
				output = output + "Update Details: " + vUpdateDetails + Environment.NewLine;
			}
			if (vScriptType != string.Empty)
			{
				output = output + "ScriptType: " + vScriptType + Environment.NewLine;
			}
			// The numeric keys are written even at their defaults, unlike the text keys above.
			output = output + "PlayResX: " + vPlayResX.ToString() + Environment.NewLine;
			output = output + "PlayResY: " + vPlayResY.ToString() + Environment.NewLine;
			output = output + "WrapStyle: " + vWrapStyle.ToString() + Environment.NewLine;
			if(vUnknown.Length != 0)
			{
				for(int i=0; i<=vUnknown.GetUpperBound(0); i++)
				{
					output = output + vUnknown[i] + Environment.NewLine;
				}
			}
			return output;
		}

		private string vTitle;
		private string vOriginalScript;
		private string vOriginalTranslation;
		private string vOriginalEditing;
		private string vOriginalTiming;
		private string vSynchPoint;
		private string vScriptUpdatedBy;
		private string vUpdateDetails;
		private string vScriptType;
		private int vPlayResX;
		private int vPlayResY;
		private int vWrapStyle;
		private string[] vUnknown;
		private string vComments;
	}
}
