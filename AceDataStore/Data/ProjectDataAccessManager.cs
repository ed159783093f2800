using System;
using System.Collections.Generic;

namespace Autodesk.Electrical.Data
{
	/// <summary>
	/// Handles Scenarios where Access Database is used.
	/// </summary>
	/// <remarks>HB3 scenario's pertain to ALL database. Project database moved to access for performance related issues.</remarks>
	internal class ProjectDataAccessManager : IProjectDataManager
	{
		#region Properties
		public ErrorDataLog ErrorDataLog { get; } = new ErrorDataLog();
		public string MDBFolder { get; set; } = string.Empty;

		public string ConnectionContext
		{
			get
			{
				return mConnectionContext;
			}
			set
			{
				mConnectionContext = value;
				ParseConnectionContext();
			}
		}

        #endregion
        #region Methods

        /// <summary>
        /// Creates the MDB from the embedded empty template when the file is missing. It then fills
        /// in the schema, which the template lacks. Returns null when the path cannot be built, the
        /// template cannot be written, or the data is not valid.
        /// </summary>
        public IProjectDataAPI Create(string projectKey, bool enableCache=true)
		{
			var path = GenerateMDBFilePath(projectKey);
			if (!string.IsNullOrEmpty(path))
			{
				AccessDBProjectData data = null;
				if (!System.IO.File.Exists(path))
				{
					// Look at EmbeddedResource for defaulted PROJECT.MDB
					using (var inStream = System.Reflection.Assembly.GetExecutingAssembly()
								.GetManifestResourceStream("Autodesk.Electrical.AceDataStore." +
								"Resources.EmptyTemplate.mdb"))
					{
						if (null != inStream)
						{
							try
							{
								// Write this MDB to the disk path
								var buffer = new byte[inStream.Length];
								inStream.ReadExactly(buffer);
								System.IO.File.WriteAllBytes(path, buffer);
							}
							catch (Exception ex)
							{
								ErrorDataLog.Add(ex, ErrorType.StorageCreation);
								return null;
							}
						}
					}

					// this DOES NOT add schema structures.
					data = CreateProjectData(path, enableCache);
					// so fill in the DB Structure
					data?.FillDBStructure();
				}
				else
					data = CreateProjectData(path, enableCache);

				return data;
			}
			else
				ErrorDataLog.Add("Failed to create database: invalid path specified.",ErrorType.StorageCreation);
			return null;
		}

		/// <summary>
		/// Opens an existing MDB only. Unlike Create, nothing is written or logged on an empty
		/// path.
		/// </summary>
		public IProjectDataAPI Initialize(string projectKey)
		{
			// Preferably wdprj path
			var path = GenerateMDBFilePath(projectKey);
			if (!string.IsNullOrEmpty(path))
				return CreateProjectData(path);

			return null;
		}

		public IProjectDataAPI CreateFromMdb(string mdbPath)
		{
			if (!string.IsNullOrEmpty(mdbPath))
			{
				AccessDBProjectData data = null;
				if (!System.IO.File.Exists(mdbPath))
				{
					// Look at EmbeddedResource for defaulted PROJECT.MDB
					using (var inStream = System.Reflection.Assembly.GetExecutingAssembly()
								.GetManifestResourceStream("Autodesk.Electrical.AceDataStore." +
								"Resources.EmptyTemplate.mdb"))
					{
						if (null != inStream)
						{
							// Write this MDB to the disk path
							try
							{
								var buffer = new byte[inStream.Length];
								inStream.Read(buffer, 0, buffer.Length);
								System.IO.File.WriteAllBytes(mdbPath, buffer);
							}
							catch (Exception ex)
							{
								ErrorDataLog.Add(ex, ErrorType.StorageCreation);
								return null;
							}
						}
					}

					// this DOES NOT add schema structures.
					data = CreateProjectData(mdbPath);
					// so fill in the DB Structure
					data?.FillDBStructure();
				}
				else
					data = CreateProjectData(mdbPath);

				return data;
			}
			else
				ErrorDataLog.Add("Failed to create database: invalid path specified.", ErrorType.StorageCreation);

			return null;
		}

		/// <summary>
		/// data must be a DBProjectData. Any other implementation throws InvalidCastException.
		/// </summary>
		public void TerminateAndCleanUp(IProjectDataAPI data)
		{
			((DBProjectData)data).Dispose();
		}

		public string GetDatasource(string projectKey)
		{
			return GenerateMDBFilePath(projectKey);
		}

		public bool DataExists(string projectKey)
		{
			var path = GenerateMDBFilePath(projectKey);
			if (System.IO.File.Exists(path))
				return true;

			return false;
		}

		/// <summary>
		/// Returns an empty string when MDBFolder does not exist or no file name is left.
		/// "c:/p/Demo.wdprj" gives "&lt;MDBFolder&gt;\DEMO.mdb", so project names that differ only
		/// in case share one MDB.
		/// </summary>
		private string GenerateMDBFilePath(string projectFilePath)
		{
			// we want to replace *.WDPRJ with .MDB
			var mdbFilePath = string.Empty;
			if (!string.IsNullOrEmpty(projectFilePath) && System.IO.Directory.Exists(MDBFolder))
			{
				//	Reserved words, there's no point in worrying about \ as EN doesn't allow for such chars in file name
				//	< (less than)
				//  > (greater than)
				//  : (colon)
				//  " (double quote)
				//  / (forward slash)
				//  \ (backslash)
				//  | (vertical bar or pipe)
				//  ? (question mark)
				//  * (asterisk)
				var projectName = System.IO.Path.GetFileNameWithoutExtension(projectFilePath.Replace('/', '\\').ToUpperInvariant().Trim());
				if(!string.IsNullOrEmpty(projectName))
					mdbFilePath = System.IO.Path.Combine(MDBFolder, projectName + ".mdb");
			}
			return mdbFilePath;
		}

		/// <summary>
		/// Reads "key=value" pairs separated by ';'. Tokens without exactly one '=' are dropped,
		/// and a later duplicate key overwrites an earlier one. Keys are not trimmed before
		/// comparison. "MDB Folder=c:/data" sets MDBFolder to "C:\DATA".
		/// </summary>
		private void ParseConnectionContext()
		{
			var tokens = ConnectionContext.Split(new[] { ';' });
			var connData = new Dictionary<string, string>();
			foreach (var token in tokens)
			{
				var keyValue = token.Split(new[] { '=' });
				if (keyValue.Length == 2)
					connData[keyValue[0]] = keyValue[1];
			}
			foreach (var keyValue in connData)
			{
				if (keyValue.Key.ToUpperInvariant() == CCKeyMDBFolder)
				{
					MDBFolder = keyValue.Value;
					var adjust = MDBFolder.Replace('/', '\\');
					adjust = adjust.ToUpperInvariant();
					adjust = adjust.Trim();
					MDBFolder = adjust;
				}
			}
		}

		private AccessDBProjectData CreateProjectData(string connContext, bool enableCache = true)
		{
			AccessDBProjectData data = new AccessDBProjectData(connContext, enableCache);
			// An instance that reports no valid data is turned into null, so callers test only for
			// null.
			if (data!=null && !data.HasValidData)
				data = null;

			return data;
		}
		#endregion

		#region Data members
		private const string CCKeyMDBFolder = "MDB FOLDER";
		#endregion

		private string mConnectionContext = string.Empty;
	}
}
