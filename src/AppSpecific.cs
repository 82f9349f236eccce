/*
 * Holds application-wide constants and lookups: the Code classes grouped by hundreds, the folders
 * where the program keeps its files, and the build-stage text taken from BuildSpecificPermissions.
 * BaseClass and GraphicsFileFolder sort a Code into the same three groups. One returns the group's
 * head code and the other returns a folder name. Each folder path is rebuilt from AppFileFolder on
 * every read, so they share one root and end with a backslash.
 */
using System;

namespace MidaVia
{
    public static class AppSpecific
    {
        #region Enumerations

        /// <summary>
        /// Enumerates the known classes of NPx application
        /// </summary>
        public enum Code
        {
            Undefined      = 0,

            /// <summary>
            /// Values are grouped by hundreds: 1 to 4 are applications, 100 to 102 are devices and
            /// 200 to 201 are data interfaces. A value with no case falls to Undefined in BaseClass
            /// and to General in GraphicsFileFolder.
            /// </summary>
            Application    = 1,
            SEP            = 2,
            Operator       = 3,
            Product        = 4,

            Device         = 100,
            AxpController  = 101,
            CellController = 102,

            DataInterface  = 200,
            AppDatabase    = 201,

            /// <summary>
            /// ListCount sits just past the last data-interface value and has no case of its own
            /// below, so BaseClass maps it to Undefined and GraphicsFileFolder maps it to General.
            /// </summary>
            ListCount      = 202
        }

        /// <summary>
        /// Enumerates the modes of operation of the application
        /// </summary>
        public enum Mode
        {
            Unknown        = 0

        }

        /// <summary>
        /// Enumerates the forms used by the application
        /// </summary>
        public enum Screen
        {
            App            = 0

        }

        #endregion

        #region Components

        /// <summary>
        /// Clone returns a shallow copy through MemberwiseClone, so any reference-type fields are
        /// shared between the copy and the original.
        /// </summary>
        public class Parameters : ICloneable
        {
            #region Properties

            public static string ClassName
            {
                get
                {
                    return "Parameters";
                }
            }

            public static string FullClassName
            {
                get
                {
                    return "AppSpecific.Parameters";
                }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Creates a duplicate copy of a custom object.
            /// </summary>
            public object Clone()
            {
                return MemberwiseClone();
            }
            #endregion

        }

        #endregion

        #region Properties

        public static string ClassName
        {
            get
            {
                return "AppSpecific";
            }
        }

        public static string FullClassName
        {
            get
            {
                return "MidaVia.AppSpecific";
            }
        }

        public static string AppFileFolder
        {
            get
            {
                // Builds the root from the Personal (documents) folder, then "\MidaVia ", the
                // application name and a trailing backslash. For a documents folder D:\Docs and
                // the name Demo this gives D:\Docs\MidaVia Demo\. The trailing backslash lets each
                // folder property below append its subfolder name directly.
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\MidaVia " + App.Name + @"\";
            }
        }

        public static string CfgFileFolder
        {
            get
            {
                return AppFileFolder + @"Configuration\";
            }
        }

        public static string BckFileFolder
        {
            get
            {
                return AppFileFolder + @"Backups\";
            }
        }

        public static string LogFileFolder
        {
            get
            {
                return AppFileFolder + @"Events\";
            }
        }

        public static string LogEventType
        {
            get
            {
                return "App.Information";
            }
        }

        public static string CsvFileFolder
        {
            get
            {
                return AppFileFolder + @"Recordings\";
            }
        }

        public static string CsvDataType
        {
            get
            {
                return "App.DataRecorder";
            }
        }

        public static string PngFileFolder
        {
            get
            {
                return AppFileFolder + @"Pictures\";
            }
        }

        public static string SdfFileFolder
        {
            get
            {
                return AppFileFolder + @"Database\";
            }
        }

        public static string SoundFileFolder
        {
            get
            {
                return AppFileFolder + @"Sounds\";
            }
        }

        public static string OutputFileFolder
        {
            get
            {
                return AppFileFolder + @"Output\";
            }
        }

        public static string MidaViaIcon
        {
            get
            {
                return "General.MidaVia - Reversed";
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calculates the Base Class of the given Application class
        /// </summary>
        public static Code BaseClass( Code appClass )
        {
            // Starts as Undefined, so any value without a case returns Undefined; this covers
            // ListCount and any integer cast to Code outside the enumeration.
            Code baseClass = Code.Undefined;

            // A group's head value maps to itself, so CellController (102) and Device (100) both
            // give Device.
            switch ( appClass )
            {
                case Code.Undefined:
                    baseClass = Code.Undefined;
                    break;

                case Code.Application:
                case Code.SEP:
                case Code.Operator:
                case Code.Product:
                    baseClass = Code.Application;
                    break;

                case Code.Device:
                case Code.AxpController:
                case Code.CellController:
                    baseClass = Code.Device;
                    break;

                case Code.DataInterface:
                case Code.AppDatabase:
                    baseClass = Code.DataInterface;
                    break;
            }

            return baseClass;
        }

        /// <summary>
        /// Calculates the name of the specific Graphics File Folder for the given Application class
        /// </summary>
        public static string GraphicsFileFolder( Code appClass )
        {
            string folder;

            switch ( appClass )
            {
                case Code.Undefined:
                case Code.Application:
                case Code.SEP:
                case Code.Operator:
                case Code.Product:
                // The default label shares this branch, so ListCount and any unlisted value also
                // give General, and folder is assigned on every path.
                default:
                    folder = "General";
                    break;

                case Code.Device:
                case Code.AxpController:
                case Code.CellController:
                    folder = "Devices";
                    break;

                case Code.DataInterface:
                case Code.AppDatabase:
                    folder = "DataSystems";
                    break;
            }

            return folder;
        }

        public static string CodeDot()
        {
            // The single-character mark comes from BuildSpecificPermissions; with the current
            // flags it is "a".
            return BuildSpecificPermissions.CodeDot();
        }

        public static string CodeCircle()
        {
            // Returns the stage name from CodeCycle; with the current flags it is "Alpha".
            return BuildSpecificPermissions.CodeCycle();
        }

        public static bool SharedIp(string tcpIpAddress)
        {
            // Only an empty address counts as shared; any other text, even spaces, does not.
            // Reading Length throws on a null argument.
            return tcpIpAddress.Length == 0;
        }
        #endregion
 
    }
}
