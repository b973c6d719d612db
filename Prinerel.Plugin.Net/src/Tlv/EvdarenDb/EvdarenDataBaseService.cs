using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.Data.Message;
using Prinerel.Plugin.Net.Tlv.Data.Json;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb;
using Prinerel.Plugin.Net.Tlv.Data.EvdarenDb.Regions;
using Prinerel.Plugin.Net.Tlv.Extensions;
using Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter;
using Prinerel.Plugin.Net.Tlv.EvdarenDb.Formatter.Factory;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Parser.Collection;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy.Data;

namespace Prinerel.Plugin.Net.Tlv.EvdarenDb
{
	// This class does not have plugin base class
	// Ariel (Angular application) will call it to manipulate evdaren data bases
	[ServiceBinding("EvdarenDataBaseService")]
    // ReSharper disable once InconsistentNaming
    internal class EvdarenDataBaseService : IWtfService
	{
		#region Private Methods
		// will read evdarenDb from file, convert it to a releted object
		internal EvdarenDataBaseReturnData BuildEvdarenDataBaseFromFileInternal(string filePath)
		{
			// A missing file is reported in the result, not thrown.
			if (!File.Exists(filePath))
			{
				return new EvdarenDataBaseReturnData
				{
					CallResult = new OperationMessage
					{
						Result = false,
						Message = filePath + " does not exist."
					}
				};
			}

			// Tlvs come from debug folder as a file (binary file, like folder_XXXX_service_3 folder).
			byte[] tlvs = File.ReadAllBytes(filePath);

			m_ServiceContext.Logger.Debug($"Going to parse {filePath} ...");

			// Get a collection of TLV (like type 0x06000001: software version tlv) the tlv include a command list as payload.
			IFwTlvStructsCollection allTlvStructs = m_TlvDataParser.GetAllTlvStructs(tlvs);

			m_ServiceContext.Logger.Debug($"Successfully parsed {filePath}.");
			m_ServiceContext.Logger.Debug($"Found {allTlvStructs.Count()} tlvs.");

			// Only the first registered provider is used. If none is registered, the regions are
			// empty and conversion still runs.
			IEvdarenDbDataProvider nearestEvdarenDbProvider = m_ServiceContext.ServiceContainer
				.GetAllServicesByType<IEvdarenDbDataProvider>().FirstOrDefault();
			
			IEnumerable<Region> allDefaultRegions = nearestEvdarenDbProvider?.GetAllRegions() ?? Enumerable.Empty<Region>();

			// Combines the tlvs in to a single EvdarenDB-Data. We can save this to a EvdarenDB-file (like regular EvdarenDB-file’s). 
			EvdarenDataBaseReturnData evdarenDb = new EvdarenDataBaseReturnData
			{
				CallResult = new OperationMessage
				{
					Result = true,
					Message = "Successfully Converted All Tlvs to Evdaren Data Base."
				},
				DbData = allTlvStructs.ToEvdarenDbData(allDefaultRegions)
			};

			return evdarenDb;
		}

		// checks that the resolved path lies inside the given directory
		private static bool IsPathWithinDirectory(string path, string directory)
		{
			// A trailing separator is added so that a sibling is not matched by prefix. For
			// example, C:\a\Temp2\x does not start with C:\a\Temp\. The comparison ignores case.
			string fullDirectory = Path.GetFullPath(directory)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase);
		}
		#endregion
		// TLV parser.
		private readonly ITlvDataParser m_TlvDataParser;
	    private readonly IEvdarenDbFormatterFactory m_EvdarenDbFormatterFactory;
		private static readonly string DebugFoldersBaseDirectory;

	    static EvdarenDataBaseService()
	    {
		    // Uses the root of the drive that holds the assembly. For an assembly on D:, this
		    // gives D:\OSData\SystemData\Temp\PRINEREL2G.
		    DebugFoldersBaseDirectory = Path.Combine(Path.GetPathRoot(Assembly.GetExecutingAssembly().Location),
			    "OSData/SystemData/Temp/PRINEREL2G");
	    }

        internal EvdarenDataBaseService()
		    : this(TlvDataParser.CreateNew(), EvdarenDbFormatterFactory.CreateNew())
	    {

        }

	    internal EvdarenDataBaseService(IEvdarenDbFormatterFactory evdarenDbFormatterFactory)
		    : this(TlvDataParser.CreateNew(), evdarenDbFormatterFactory)
	    {

        }

        // Current wtf service plugin context
        private IServiceContext m_ServiceContext = null;

	    internal EvdarenDataBaseService(
		    ITlvDataParser tlvDataParser,
		    IEvdarenDbFormatterFactory evdarenDbFormatterFactory
	    )
	    {
		    m_TlvDataParser = tlvDataParser;
		    m_EvdarenDbFormatterFactory = evdarenDbFormatterFactory;
	    }

	    // Plugin Interface Methods

	    // We have no external resource to release - not like 1902 plugin which sniffers traffic
	    public void Dispose()
	    {
	    }

	    // plugin framework binds service interface to plugin.
	    public void OnServiceBind(IServiceContext serviceContext)
	    {
		    m_ServiceContext = serviceContext;
	    }

        // Will build evdaren data base from file content service
	    [ServiceEndPointUrl("BuildEvdarenDataBaseFromFile")]
		internal EvdarenDataBaseReturnData BuildEvdarenDataBaseFromFile(TlvFileReceiveData tlvFileReceiveData)
	    {
			// Creates the path of the TLV file.
		    string currentTempDirectory = Path.Combine(DebugFoldersBaseDirectory, "Temp");

		    // If TlvFileName is rooted, Path.Combine returns it unchanged, and ".." segments
		    // survive here. The check below catches both.
		    string filePath = Path.Combine(
			    currentTempDirectory,
			    tlvFileReceiveData.TlvFileName);
		    try
		    {
			    // The check runs inside the try, so an invalid path that makes GetFullPath throw
			    // is also reported as a failed result.
			    if (!IsPathWithinDirectory(filePath, currentTempDirectory))
			    {
				    return new EvdarenDataBaseReturnData
				    {
					    CallResult = new OperationMessage
					    {
						    Result = false,
						    Message = tlvFileReceiveData.TlvFileName + " is not a valid file name."
					    }
				    };
			    }

			    return BuildEvdarenDataBaseFromFileInternal(filePath);
		    }
		    catch (Exception ex)
		    {
			    // Parse or IO errors reach the caller only as the exception message.
			    return new EvdarenDataBaseReturnData
		        {
				    // If there is an error in the parsing, will be delivered in the 'message'.
					CallResult = new OperationMessage
			        {
				        Result = false,
				        Message = ex.Message
			        }
		        };
			}
	    }

        // save evdaren data base to a file in the html root
		[ServiceEndPointUrl("SaveEvdarenDataBaseToFile")]
		 internal TlvToFileReturnData SaveEvdarenDataBaseToFile(EvdarenDbToFileReceiveData evdarenDbToFileReceiveData)
		 {
			//ask for file save location:
			ServiceProviderConfiguration configuration = new ServiceProviderConfiguration
			{
				ServiceName = "gtw",
				ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
			};

			// Resolves the "gtw" service, waiting up to five seconds. A null result means it could
			// not be resolved.
			var gwtService = m_ServiceContext.ServiceProvider.GetService(ref configuration);

			if (gwtService == null)
			{
				return new TlvToFileReturnData()
				{
					CallResult = new OperationMessage
					{
						Result = false,
						Message = "Could not resolve gwt service."
					}
				};
			}

			// Calls the html_root endpoint with an empty string payload; the reply must contain an
			// "html_root" property.
			CallReturnData<JObject> result = gwtService.Call<JObject, string>(
				new CallData
				{
					CallTimeOut = TimeSpan.FromSeconds(10),
					EndPointUrl = "html_root",
				}, string.Empty);

			if (result.HasError)
			{
				return new TlvToFileReturnData()
				{
					CallResult = new OperationMessage
					{
						Result = false,
						Message = result.ErrorMessage
					}
				};
			}

			// Find file download path.
			var downloadFilePath = result.Data["html_root"].Value<string>();

			// Adding a file extension separated by a 'dot'.
			var validFileExtension = evdarenDbToFileReceiveData.FileExtension.StartsWith(".") ? evdarenDbToFileReceiveData.FileExtension : "." + evdarenDbToFileReceiveData.FileExtension;
			 
			// Created a new file name with the extension.
			string fileName = evdarenDbToFileReceiveData.FileName + validFileExtension;

			// Creates the path where the TLV file will be stored.
			downloadFilePath = Path.Combine(downloadFilePath, "evdaren");

			// Opens- in case it's not created - the folder where the TLV file will be stored.
			if (!Directory.Exists(downloadFilePath))
			{
				// Creates the "evdaren" folder under the html root on the first save.
				Directory.CreateDirectory(downloadFilePath);
			}
			
			// Trying to create the file including the data.
			try
			{
				// The extension already carries a leading dot at this point, so "json" and ".json"
				// both give name.json.
				string targetFilePath = Path.Combine(downloadFilePath, fileName);
				// A file name containing ".." or a rooted path would leave the evdaren folder; such
				// names are rejected before any write.
				if (!IsPathWithinDirectory(targetFilePath, downloadFilePath))
				{
					return new TlvToFileReturnData()
					{
						CallResult = new OperationMessage
						{
							Result = false,
							Message = $"Failed to save evdaren data, {fileName} is not a valid file name."
						}
					};
				}

				// The formatter is chosen by the dotted extension.
				IEvdarenDbFormatter evdarenDbFormatter = m_EvdarenDbFormatterFactory.GetEvdarenDbFormatter(validFileExtension);
				// ImageType is set on the caller's object before formatting, so the saved file
				// always carries 1.
				evdarenDbToFileReceiveData.EvdarenDb.InfoData.ImageType = 1;
				// The path returned by the formatter is the one reported back, not targetFilePath.
				string savedPath = evdarenDbFormatter.FormatEvdarenDbToFile(targetFilePath, evdarenDbToFileReceiveData.EvdarenDb);

				return new TlvToFileReturnData()
				{
					CallResult = new OperationMessage
					{
						Result = true,
						Message = $"Successfully saved evdaren data to {fileName}."
					},
					FileName = fileName,
					FilePath = savedPath
				};

			}
			catch (Exception ex)
			{
				m_ServiceContext.Logger.Error(ex);

				return new TlvToFileReturnData()
				{
					CallResult = new OperationMessage
					{
						Result = false,
						Message = $"Failed to save evdaren data, Error: {ex.Message}"
					}
				};
			}
		 }
		/// <summary>
		/// Only logs. The null-conditional allows the event to arrive before OnServiceBind.
		/// </summary>
		[SubscribeChannel("another_day")]
		private void AnotherDay(JObject data = null)
		{
			m_ServiceContext?.Logger.Info($"AnotherDay {GetType().Name}");
	    }
	}
}
