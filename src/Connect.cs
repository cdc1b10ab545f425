using System;
using System.Reflection;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using System.Windows.Forms;

namespace x.doc
{
	/// <summary>The object for implementing an Add-in.</summary>
	/// <seealso class='IDTExtensibility2' />
	public class Connect : IDTExtensibility2
	{
        #region Fields

        private DTE2 _applicationDTE2Object;
        private AddIn _addInInstance;

        private Window _windowToolWindow;
        private OutputWindowPane _outputWindowPane;

        #endregion

        #region CTOR & DTOR

		/// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
		public Connect() 
		{
		}

        #endregion

        #region IDTExtensibility Members

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
            // The host passes the automation root and this add-in as plain objects, so they are
            // cast before use.
            _applicationDTE2Object = (DTE2)application;
            _addInInstance = (AddIn)addInInst;

            OutputWindow outputWindow = (OutputWindow)_applicationDTE2Object.Windows.Item(EnvDTE.Constants.vsWindowKindOutput).Object;
            // A dedicated output pane named after the tool window is created and handed to
            // ToolWindowControl for its messages.
            _outputWindowPane = outputWindow.OutputWindowPanes.Add(ToolWindowControl.ToolWindowName);
            ToolWindowControl.ConnectDTEEnvironment(application, _addInInstance, _outputWindowPane);

            object toolControl = null;

            // This fixed identifier names the tool window to the host; it must stay the same for
            // the host to treat the window as the same one.
            string guidStr = "{FCBF911C-17BA-4260-88A5-9BD84C5C1188}";
            Windows2 windows2 = (Windows2)_applicationDTE2Object.Windows;
            Assembly toolAssembly = Assembly.GetExecutingAssembly();
            // The host instantiates the control class from this assembly's file, so the assembly
            // location and class name must match the control.
            _windowToolWindow = windows2.CreateToolWindow2(_addInInstance, toolAssembly.Location, ToolWindowControl.ToolWindowClassName, ToolWindowControl.ToolWindowName, guidStr, ref toolControl);

            // The tab icon comes from the embedded bitmap resource, passed to the host as a bitmap
            // handle.
            _windowToolWindow.SetTabPicture(Resource.x_doc_tool_bmp.GetHbitmap());
            _windowToolWindow.Visible = true;
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
            ToolWindowControl.DisconnectDTEEnvironment();
		}

		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}

		#endregion
	}
}
