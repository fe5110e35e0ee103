/*
 * Runs a configurable list of buttons that each fire a relay on a DoorBird unit, reached over TCP
 * with a host, username and password. Applying configuration builds the list's actions and events
 * and, unless the unit refuses the login, starts a reconnect. The reconnect and every button press
 * run on thread-pool threads. Both take deviceLock, so a relay call never overlaps a reconnect. A
 * reconnect happens only when the host, username and password differ from the last recorded set,
 * and none runs after disposal.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.Properties;

namespace SOLNOTEC.SDK.DoorBird.Relay
{
	/*****************************************************************************************
	  SDK5 Class (Extension)
	*****************************************************************************************/
	public class Extension : CPLLCSDKExtension
	{
		private CPLLCSDKDeviceButtonList buttonList;
		private SOLNOTECDoorBird doorBird;
		/// <summary>
		/// Host, username and password joined with a dash. It is recorded before the queued connect
		/// runs, so a later call with the same values returns early whatever that connect did.
		/// </summary>
		private string lastConnection;
		/// <summary>
		/// Volatile so that thread-pool work reads the flag set by Dispose without holding a lock.
		/// </summary>
		private volatile bool isDisposed;
		/// <summary>
		/// Held by the reconnect and by each button press, so only one of them uses Device or
		/// doorBird at a time.
		/// </summary>
		private readonly object deviceLock = new object();
		/// <summary>
		/// Guards only the compare-and-set of lastConnection.
		/// </summary>
		private readonly object connectionLock = new object();

		public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args,resources,createDevice(),createSettings(),Resources.SOLNOTEC_SDK_DoorBird_Relay)
		{
			try
			{
				onConsole?.Invoke(String.Format(Resources.SOLNOTEC_SDK__0__extension_in_debug_mode__1_,Resources.SOLNOTEC_SDK_DoorBird_Relay,isTesting));
				doorBird=new SOLNOTECDoorBird();
				doorBird.onException=onException;
				doorBird.onInvalidIP=invalidIPAddress;
				doorBird.onInvalidLogin=invalidLogin;
				doorBird.onNoPermission=noPermission;
				doorBird.onError=doorBirdError;
				debuggingChanged(isTesting);
				buttonList=new CPLLCSDKDeviceButtonList(this,(SOLNOTECListButtonsDevice)Device,Resources.Button_List,10);
				buttonList.onConsole=toConsole;
				buttonList.onException=onException;
				// Each entry's values follow this order, so the id lands at index 2, where
				// buttonPressed reads it as the relay.
				buttonList.Parameters=new string[]{Resources.parameter_description,Resources.parameter_type,Resources.parameter_id};
				buttonList.Example=Resources.example_Enter_Button_Description_Type_Id__;
				buttonList.onButtonPressed=buttonPressed;
				buttonList.establishAttributes(ApplyConfigurationItems);
				buttonList.establishProperties();
				buttonList.Link();
			}
			catch(Exception e)
			{
				onException(Resources.Extension,e);
			}
		}

		public override void Dispose()
		{
			onConsole?.Invoke(Resources.Unloading_extension);
			// Set before doorBird and the list are disposed, so a reconnect still waiting for
			// deviceLock sees it and returns.
			isDisposed=true;
			doorBird?.Dispose();
			buttonList?.Dispose();
			base.Dispose();
		}

		public override void debuggingChanged(bool on)
		{
			onConsole?.Invoke(String.Format(Resources.SOLNOTEC_SDK__0__extension_debugging_is_now___1_,Resources.SOLNOTEC_SDK_DoorBird_Relay,on));
			// Passing null while debugging is off stops doorBird from writing to the console.
			doorBird?.setConsole(on ? toConsole : null);
		}

		private static SOLNOTECListButtonsDevice createDevice()
		{
			return new SOLNOTECListButtonsDevice{Name=Resources.SOLNOTEC_SDK_DoorBird_Relay,URL=Resources.documentation_url};
		}

		private static CPLLCSDKDeviceSettings createSettings()
		{
			return new CPLLCSDKDeviceSettings
			{
				isExtension=true,
				licenseKey=Resources.license_key,
				isDevice=false,
				useSaveState=false,
				isTcp=true,
				defHost=String.Empty,
				defPort=80,
				hasLogin=true,
				defUsername=String.Empty,
				defPassword=String.Empty,
				coverType=Resources.icon_rooms_door,
				uiTitle=Resources.Relay__Bell_DoorBird,
				iconClose=Resources.icon_close_triangle,
				promptScreen=true,
				promptClick=false,
				promptFields=false,
				promptPin=true,
				promptAuto=false,
				promptFeedback=false,
				promptTileOnly=false,
				promptPolling=false,
				promptIcons=true,
				defClick=false,
				defFeedback=false,
				defHome=false,
				defRoom=true,
				defTileOnly=false,
			};
		}

		private void startDeviceSocket()
		{
			onConsole?.Invoke(Resources.startDeviceSocket);
			try
			{
				// Host and username are trimmed but the password is not, so spaces around a
				// password stay part of it and of the connection key.
				string xhost=Values.getString(CPLLCSDKConfigurationValues.cExtensionHost)?.Trim()??String.Empty;
				string xusr=Values.getString(CPLLCSDKConfigurationValues.cExtensionUsername)?.Trim()??String.Empty;
				string xpwd=Values.getString(CPLLCSDKConfigurationValues.cExtensionPassword)??String.Empty;
				string connection=xhost+Resources.dash+xusr+Resources.dash+xpwd;
				// An empty host returns without touching lastConnection, so a host entered later
				// still triggers a connect.
				if(xhost==String.Empty || isDisposed)
				{
					return;
				}
				lock(connectionLock)
				{
					// For example, a second apply with host, user and password all unchanged
					// builds the same key and returns here without reconnecting.
					if(connection==lastConnection)
					{
						return;
					}
					lastConnection=connection;
				}
				ThreadPool.QueueUserWorkItem(_=>
				{
					try
					{
						SOLNOTECDeviceTCPSProperties properties=new SOLNOTECDeviceTCPSProperties();
						properties.propHost=xhost;
						properties.propUsername=xusr;
						properties.propPassword=xpwd;
						lock(deviceLock)
						{
							// A reconnect still queued when the extension is disposed is dropped.
							if(isDisposed)
							{
								return;
							}
							// The old connection is closed and disposed before the new properties
							// are set. doorBird is linked only after Device.Connect returns.
							Device.Disconnect();
							Device.Dispose();
							Device.Properties=properties;
							Device.Connect();
							doorBird.Link(xhost,xusr,xpwd);
						}
						Abort(false);
					}
					catch(Exception e)
					{
						onException(Resources.startDeviceSocket,e);
					}
				});
			}
			catch(Exception e)
			{
				onException(Resources.startDeviceSocket,e);
			}
		}

		private void buttonPressed(int b)
		{
			onConsole?.Invoke(String.Format(Resources.SOLNOTECDoorBird__0__button_1__pressed,Resources.SOLNOTEC_SDK_DoorBird_Relay,b));
			string[] list=buttonList.getValues(b);
			// For values like description, type and 2, the relay is 2. With fewer than three
			// values, bell receives an empty string.
			string relay=list.Length>2?list[2]:String.Empty;
			ThreadPool.QueueUserWorkItem(_=>
			{
				// Waits for any running reconnect, so bell uses the linked host and credentials.
				lock(deviceLock)
				{
					EndResult result=doorBird.bell(relay);
					if(result.err)
					{
						onError(result.errText);
					}
					else
					{
						onFeedback(result.data);
					}
				}
			});
		}

		private void noPermission()
		{
			onConsole?.Invoke(Resources.invalid_permission_error);
			onErrorLog(Resources.permission_error_invalid_url);
		}

		protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string,DriverEntityValue?> values)
		{
			try
			{
				onConsole?.Invoke(String.Format(Resources.SOLNOTEC_SDK__0__extension_apply_configuration__1___2,Resources.SOLNOTEC_SDK_DoorBird_Relay,action,stepId));
				// The license splash step is acknowledged with null and applies nothing.
				if(stepId==Resources.SplashLicenseStep)
				{
					return null;
				}
				base.ApplyConfigurationItems(action,stepId,values);
				// The button list is rebuilt and a connection attempted only when eDict is empty
				// after the base apply.
				if(eDict.Count==0)
				{
					buttonList.RetrieveAttributes();
					buttonList.establishActions();
					buttonList.establishEvents();
					buttonList.handleInitialization();
					RaiseDefinitionChangedEvent();
					// A reconnect is attempted for any action other than Update, or for an Update
					// of the general device step, and then only when checkLogin does not report a
					// refusal.
					if((action!=DataDrivenConfigurationController.ApplyConfigurationAction.Update || stepId==Resources.GeneralDeviceConfigurationStepId) && !checkLogin())
					{
						startDeviceSocket();
					}
					onEnd();
					onConsole?.Invoke(Resources.CPLLCSDK_extension_apply_configuration_ending);
				}
			}
			catch(Exception e)
			{
				onException(Resources.ApplyConfigurationItems,e);
			}
			// Also reached after an exception, so a result is always returned.
			return handleApplyConfigurationItemsReturn();
		}

		private bool checkLogin()
		{
			onConsole?.Invoke(Resources.device_socket_check);
			bool? login=doorBird.checkLogin(Values.getString(CPLLCSDKConfigurationValues.cExtensionHost),Values.getString(CPLLCSDKConfigurationValues.cExtensionUsername),Values.getString(CPLLCSDKConfigurationValues.cExtensionPassword));
			// Only an explicit false counts as refused. A null result, where the check could not
			// decide, still lets startDeviceSocket run.
			bool refused=login==false;
			if(refused)
			{
				invalidUsernamePassword();
			}
			return refused;
		}

		public override void onInitialize()
		{
			onConsole?.Invoke(Resources.initialization);
			buttonList.updateUIInitialize();
		}

		public override void onUpdate()
		{
			onConsole?.Invoke(Resources.update);
			buttonList.updateUI();
		}

		private void invalidLogin()
		{
			onErrorLog(Resources.login_error_invalid_username_password);
		}

		private void doorBirdError(string e)
		{
			onConsole?.Invoke(Resources.error__+e);
		}
	}
}
