using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;

namespace evvoNo
{
     /// <summary>
     /// Splits a SQL script into batches at lines holding only "go" (any case), optionally followed
     /// by a "--" comment. Batches are trimmed and empty ones are dropped.
     /// </summary>
     public class ScriptParser
    {
		const string delimiter = "go";
		const string nlDelim = "\n";
        internal const string cMessage = "Lz1DgfuA1l8B7y25OQFL1xBSDS125C7B1fI3wO1ewki01BdpgY0Yzfvg206mix1cfAYk2ahH3J";

		/// <summary>
		/// Parse the script and return the list of strings.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		public static string[] ParseScript(TextReader reader)
		{
			string sql = reader.ReadToEnd();
			return ParseScript(sql);
		}

		/// <summary>
		/// Parse the script and return the list of strings.
		/// </summary>
		/// <param name="sql">The SQL.</param>
		/// <returns></returns>
		public static string[] ParseScript(string sql)
		{
			StringCollection batches = new StringCollection();
			int pos = sql.IndexOf(delimiter, 0, StringComparison.OrdinalIgnoreCase);
			string batch;
			if(pos < 0)
			{
				batch = sql.Trim();

				if(batch != "")  // don't need to add empty sql
				{
					batches.Add(batch);
				}
			}
			else
			{
				int delimLen = delimiter.Length;
				int nlLen = nlDelim.Length;
				int startpos = 0;
				while(pos >= 0)
				{
					bool isDelim = false;
					// Finds the newline before this match so the text between it and "go" can be
					// tested. A match at index 0 has nothing before it.
					int nlPos = pos > 0 ? sql.LastIndexOf(nlDelim, pos - 1, StringComparison.InvariantCulture) : -1;
					if(nlPos > 0)
					{
						batch = sql.Substring(nlPos + nlLen, pos - nlPos - nlLen);
					}
					else
					{
						batch = sql.Substring(0, pos);  // go is first within content
					}

					// A match can only be a delimiter if just whitespace precedes it on its line.
					// In "category" the "go" at index 4 follows "cate", so it is skipped.
					if(IsEmptyString(batch))  // if only space between previous and current go 
					// then go is a delimiter and not inside a string or comment
					{
						// test if newline after go
						int nlPos2 = sql.IndexOf(nlDelim, pos + 1, StringComparison.InvariantCulture);
						if(nlPos2 > 0)  // ok for empty string between newline after go
						{
							batch = sql.Substring(pos + delimLen, nlPos2 - pos - delimLen);
						}
						else  // must be end of content
						{
							batch = sql.Substring(pos + delimLen);
						}

						if(IsEmptyString(batch))  // go is by itself on the line
						// then the go is a delimiter and not inside a string or comment
						{
							isDelim = true;
						}
							// if only comment after go then it is a delimiter than is not part of the string
						else  // something after go but is it a comment?
						{
							int commentPos = sql.IndexOf("--", pos + 1, StringComparison.InvariantCulture);
							if(commentPos > 0)
							{
								batch = sql.Substring(pos + delimLen, commentPos - pos - delimLen);
							}
							else
							{
								batch = sql.Substring(pos + delimLen);
							}

							if(IsEmptyString(batch))  // only comment after go then it is a delimiter and not inside a string
							{
								isDelim = true;
							}
						}

					}

					if(isDelim)
					{
						batch = sql.Substring(startpos, pos - startpos).Trim();

						if(batch != "")  // don't need to add empty sql
						{
							batches.Add(batch);
						}

						// The next batch starts right after the two delimiter characters.
						startpos = pos + delimLen;
						pos = sql.IndexOf(delimiter, startpos, StringComparison.OrdinalIgnoreCase);
					}
					else  // go was not a delimiter so keep looking
					{
						pos = sql.IndexOf(delimiter, pos + delimLen, StringComparison.OrdinalIgnoreCase);
					}
				}  // end while

				// add the sql after the last delimiter
				batch = sql.Substring(startpos).Trim();
				if(batch != "")
				{
					batches.Add(batch);
				}
			}

			// Empty or all-whitespace input gives a zero-length array.
			string[] results = (string[]) Array.CreateInstance(typeof(string), batches.Count);
			pos = 0;
			foreach(string item in batches)
			{
				results[pos++] = item;
			}

			return results;
		}

		/// <summary>
		/// Check if a string is empty
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private static bool IsEmptyString(string s)
		{
			// An empty string counts as empty.
			foreach(char c in s.ToCharArray())
			{
				if(!Char.IsWhiteSpace(c))
				{
					return false;
				}
			}

			return true;
		}
	}
}
