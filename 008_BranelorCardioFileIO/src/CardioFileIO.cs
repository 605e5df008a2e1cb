using System;
using System.Diagnostics;

namespace Branelor.CardioFileIO
{
        /// <summary>
        /// Specifies the data acquisition system
        /// </summary>
        public enum enDataAcquisitionSystem
        {
            /// <summary>
            /// Undefined or unsupported data acquisition system
            /// </summary>
            UndefinedOrNotSupported         = 0,
            /// <summary>
            /// MC_Card system
            /// </summary>
            MC_Card                         = 33000,
            /// <summary>
            /// USB_MEA64 system
            /// </summary>
            USB_MEA64                       = 50433,
            /// <summary>
            /// USB_MEA256 system
            /// </summary>
            USB_MEA256                      = 50496,
            /// <summary>
            /// USB_ME256 system
            /// </summary>
            USB_ME256                       = 50436,
            /// <summary>
            /// USB_ME128 system
            /// </summary>
            USB_ME128                       = 50437,
            /// <summary>
            /// USB_ME64 system
            /// </summary>
            USB_ME64                        = 50438,
            /// <summary>
            /// USB_ME32 system
            /// </summary>
            USB_ME32                        = 50439,
            /// <summary>
            /// MEA2100 system
            /// </summary>
            MEA2100                         = 50497,
            /// <summary>
            /// MEA2100 lite system
            /// </summary>
            MEA2100_Lite                    = 50499,
            /// <summary>
            /// MEA2100 system with 256 channels
            /// </summary>
            MEA2100_256                     = 50501,
            /// <summary>
            /// ME2100 system with 32 channels
            /// </summary>
            ME2100                          = 50502,
            /// <summary>
            /// MEA2100_Mini_system
            /// </summary>
            MEA2100_Mini                    = 50504,
            // systems under the names the device code uses (the MEA2100 family by its product ID, as above)
            Undefined = UndefinedOrNotSupported,
            Unknown = UndefinedOrNotSupported,
            BIOCAM_X = 60000,
            BRANELOR_USB1020SensorBoard = 60001,
            BRANELOR_USB3_DEVICE = 60002,
            BRANELOR_USB3_SensorBoard = 60003,
            BRANELOR_USB_DEVICE = 60004,
            MC_MEA60_USB = 60005,
            MC_USB1020_SENSORBOARD = 60006,
            MC_USB_DEVICE = 60007,
            ME2100_120 = ME2100,
            MEA2100_120 = MEA2100_Lite,
            MEA2100_120B = MEA2100_Mini,
            MEA2100_32 = 50688,
            MEA2100_60 = MEA2100,
            MEAMEA1K1020SensorBoard = 60013,
            MEAMEA1K1020SensorBoardHS32 = 60014,
            MEAMEA2100256USBInterfaceAdapter = 60015,
            MeaDual = 60016,
            MeaNA64 = 60017,
            USB_ME128_FAMILY_BS = 60018,
            USB_ME64_BI = 60019,
            USB_ME64_BI_MDF = 60020,
            USB_ME64_BI_TUTOR = 60021,
            USB_ME64_DMA = 60022,
            UsbMea64 = 60023,
        }

        /// <summary>
        /// Specifies recording type
        /// </summary>
        public enum enRecordingType
        {
            /// <summary>
            /// Undefined recording
            /// </summary>
            Undefined   = 0,
            /// <summary>
            /// Viability recording
            /// </summary>
            Viability   = 1,
            /// <summary>
            /// Standby recording
            /// </summary>
            Standby     = 2,
            /// <summary>
            /// Apply/Experiment recording
            /// </summary>
            Apply       = 3,
            /// <summary>
            /// Test recording
            /// </summary>
            Test        = 4,
            /// <summary>
            /// Control recording before the experiment (monitoring)
            /// </summary>
            Control     = 5,
            /// <summary>
            /// No recording type (same as Undefined)
            /// </summary>
            None        = Undefined,
        }

        /// <summary>
        /// Layout loaded into the device
        /// </summary>
        public enum enLayout
        {
            /// <summary>
            /// 8x8 electrodes, 100 um spacing, 10 ZIF device connector layout
            /// </summary>
            MEA_8x8_100_10 = 0,

            /// <summary>
            /// 8x8 electrodes, 200 um spacing, 10 ZIF device connector layout
            /// </summary>
            MEA_8x8_200_10 = 1,

            /// <summary>
            /// 8x8 electrodes, 200 um spacing, 30 ZIF device connector layout
            /// </summary>
            MEA_8x8_200_30 = 2,

            /// <summary>
            /// 8x8 electrodes, 1000 um spacing, 30 ZIF device connector layout
            /// </summary>
            MEA_8x8_1000_30 = 3,

            /// <summary>
            /// 6x10 electrodes, 500 um spacing, 10 device connector layout
            /// </summary>
            MEA_6x10_500_10 = 4,

            /// <summary>
            /// 6x10 electrodes, 500 um spacing, 30 device connector layout
            /// </summary>
            MEA_6x10_500_30 = 5,

            /// <summary>
            /// 6x10 electrodes with Optogenetics LED-gyorup, 500 um spacing, 30 device connector layout
            /// </summary>
            MEA_10x6_100_30 = 6,

            /// <summary>
            /// 12x10 electrodes, 1500 um edge, 1000 um spacing, 30 device connector layout
            /// </summary>
            MEA_12x10_1500_1000_30 = 44,

            /// <summary>
            /// 12x12 electrodes, 30 um spacing guard ring, 10 device connector layout
            /// </summary>
            MEA_12x12_30_10 = 7,

            /// <summary>
            /// 12x12 electrodes, 100 um spacing guard ring, 30 device connector layout
            /// </summary>
            MEA_12x12_100_30 = 8,

            /// <summary>
            /// 12x12 electrodes, 200 um spacing, 30 device connector layout
            /// </summary>
            MEA_12x12_200_30 = 9,

            /// <summary>
            /// 16x16 electrodes, 30 um spacing, 8 device connector layout, 2 x 64 ME interface
            /// </summary>
            MEA_16x16_30_8 = 10,

            /// <summary>
            /// 16x16 electrodes, 30 um spacing, 8 device connector layout, 256 ME interface
            /// </summary>
            MEA_16x16_30_8_MEA2100_v2 = 28,

            /// <summary>
            /// 16x16 electrodes, 30 um spacing, 8 device connector layout, 256 ME interface & MEA2100-MINI 6Well´headstage
            /// </summary>
            MEA_16x16_30_8_MEA2100_v3_6w = 36,

            /// <summary>
            /// 16x16 electrodes, 60 um spacing, 10 device connector layout, 2 x 64 ME interface
            /// </summary>
            MEA_16x16_60_10 = 11,

            /// <summary>
            /// 16x16 electrodes, 60 um spacing, 10 device connector layout, 256 ME interface
            /// </summary>
            MEA_16x16_60_10_MEA2100_v2 = 29,

            /// <summary>
            /// 16x16 electrodes, 60 um spacing, 10 device connector layout, 256 ME interface & MEA2100-MINI 6Well´headstage
            /// </summary>
            MEA_16x16_60_10_MEA2100_v3_6w = 37,

            /// <summary>
            /// 16x16 electrodes, 100 um spacing, 30 device connector layout, 2 x 64 ME interface
            /// </summary>
            MEA_16x16_100_30 = 12,

            /// <summary>
            /// 16x16 electrodes, 100 um spacing, 30 device connector layout, 256 ME interface
            /// </summary>
            MEA_16x16_100_30_MEA2100_v2 = 30,

            /// <summary>
            /// 16x16 electrodes, 100 um spacing, 30 device connector layout, 256 ME interface & MEA2100-MINI 6Well´headstage
            /// </summary>
            MEA_16x16_100_30_MEA2100_v3_6w = 38,

            /// <summary>
            /// 16x16 electrodes, 200 um spacing, 30 device connector layout, 2 x 64 ME interface
            /// </summary>
            MEA_16x16_200_30 = 13,

            /// <summary>
            /// 16x16 electrodes, 200 um spacing, 30 device connector layout, 256 ME interface
            /// </summary>
            MEA_16x16_200_30_MEA2100_v2 = 31,

            /// <summary>
            /// 16x16 electrodes, 200 um spacing, 30 device connector layout, 256 ME interface & MEA2100-MINI 6Well´headstage
            /// </summary>
            MEA_16x16_200_30_MEA2100_v3_6w = 39,

            /// <summary>
            /// 2x10plus4 electrodes, 300 um spacing, 80 device connector layout
            /// </summary>
            EcoFlexMEA_2x10plus4_300_80 = 34,

            /// <summary>
            /// 2x10plus4 electrodes x2, 300 um spacing, 80 device connector layout x 2
            /// </summary>
            EcoFlexMEA_2x10plus4_300_80_x2 = 35,

            /// <summary>
            /// 6x6 electrodes, 300 um spacing, 50 device connector layout
            /// </summary>
            EcoFlexMEA_6x6_300_50 = 14,

            /// <summary>
            /// 6x6 electrodes x2, 300 um spacing, 50 device connector layout x 2
            /// </summary>
            EcoFlexMEA_6x6_300_50_x2 = 15,

            /// <summary>
            /// 12x12 electrodes, 2700 um spacing, 100 device connector layout
            /// </summary>
            EcoFlexMEA_12x12_2700_100 = 16,

            /// <summary>
            /// 6x6 electrodes, 300 um spacing, 30 device connector layout
            /// </summary>
            FlexMEA_6x6_300_30 = 17,

            /// <summary>
            /// 6x6 electrodes, 300 um spacing, 30 device connector layout x 2
            /// </summary>
            FlexMEA_6x6_300_30_x2 = 18,

            /// <summary>
            /// 12x6 electrodes, 750 um spacing, 100 device connector layout
            /// </summary>
            FlexMEA72_750_100 = 19,

            /// <summary>
            /// 6Well culture plate with FlexMEA´s 8x8, 200 um spacing, 30 device connector layout x 6
            /// </summary>
            MEA_6Well_60MEA_200_30 = 20,

            /// <summary>
            /// 6Well culture plate with FlexMEA´s 16x16, 200 um spacing, 30 device connector layout, 256 ME interface & MEA2100-MINI 6Well´headstage
            /// </summary>
            MEA_6Well_256MEA_200_30_MEA2100_v3_6w = 40,

            /// <summary>
            /// 9Well culture plate with FlexMEA´s 16x16, 300 um spacing, 30 device connector layout, 39 x 16 x 16 electrodes && MEA2100-MINI 6Well´headstage
            /// </summary>
            MEA_9Well_256MEA_300_30_MEA2100_v3_6w = 41,

            /// <summary>
            /// 6Well culture plate with FlexMEA´s 16x16, 200 um spacing, 30 device connector layout, 2 x 64 ME interface
            /// </summary>
            MEA_6Well_256MEA_200_30 = 21,

            /// <summary>
            /// 6Well culture plate with FlexMEA´s 16x16, 200 um spacing, 30 device connector layout, 256 ME interface
            /// </summary>
            MEA_6Well_256MEA_200_30_MEA2100_v2 = 32,

            /// <summary>
            /// 9Well culture plate with FlexMEA´s 16x16, 300 um spacing, 30 device connector layout, 39 x 16 x 16 electrodes, 2 x 64 ME interface
            /// </summary>
            MEA_9Well_256MEA_300_30 = 22,

            /// <summary>
            /// 9Well culture plate with FlexMEA´s 16x16, 300 um spacing, 30 device connector layout, 39 x 16 x 16 electrodes, 256 ME interface
            /// </summary>
            MEA_9Well_256MEA_300_30_MEA2100_v2 = 33,

            /// <summary>
            /// 8x8 electrodes, 700 um spacing, 100 device connector layout
            /// </summary>
            EcoMEA_8x8_700_100 = 23,

            /// <summary>
            /// 8x8 electrodes, 200 um spacing, 50 device connector layout
            /// </summary>
            SquareMEA_8x8_200_50 = 24,

            /// <summary>
            /// MEA2100-qwane with 6x10 electrodes, 400 um spacing, 70 device connector layout
            /// </summary>
            Qwane_MEA_6x10_400_70 = 25,

            /// <summary>
            /// MEA2100-qwane with 6x10 electrodes, 500 um spacing, 75 device connector layout
            /// </summary>
            Qwane_MEA_6x10_500_75 = 26,

            /// <summary>
            /// MEA2100-qwane with 6x10 electrodes, 600 um spacing, 80 device connector layout
            /// </summary>
            Qwane_MEA_6x10_600_80 = 27,

            /// <summary>
            /// MEA2100_6Well_2_6x5x6_30_500_10_Optogenetics layout consists of 2 planes with 6x5x6 electrodes, 30 um spacing, 500 um interval, 10 ZIF device connector layout
            /// </summary>
            MEA_2x5x6_30_500_10 = 42,

            /// <summary>
            /// MEA2100_6Well_2_6x5x6_30_150_10_Optogenetics layout consists of 2 planes with 6x5x6 electrodes, 30 um spacing, 150 um interval, 10 ZIF device connector layout
            /// </summary>
            MEA_2x5x6_30_150_10 = 43,
            // layouts under the names the device code uses
            MEA1060_HS16_StdIF_EXT164 = 45,
            MEA1060_HS16_StdIF_EXT_Extended = 46,
            MEA1060_HS16_StdIF_LNA64_64_StdIF_EXT_128 = 47,
            MEA2100_HS32_ExtI32 = 48,
            MEA69_513_RE_GI = 49,
        }
        
        /// <summary>
        /// Specifies the device bus
        /// </summary>
        public enum enDeviceBus
        {
            /// <summary>
            /// Undefined bus type
            /// </summary>
            Undefined = 0,
            /// <summary>
            /// Simulator  type
            /// </summary>
            Simulator = 1,
            /// <summary>
            /// PCI  type
            /// </summary>
            PCI = 2,
            /// <summary>
            /// USB  type
            /// </summary>
            USB = 3,
            /// <summary>
            /// Raw data file replayed in place of live input (same as Simulator)
            /// </summary>
            FileReader = Simulator,
            /// <summary>
            /// Raw data file as data source (same as Simulator)
            /// </summary>
            FileSource = Simulator,
            /// <summary>
            /// USB 2 device behind the USB bridge
            /// </summary>
            USBBridge = 4,
            /// <summary>
            /// Branelor USB device (same as USBBridge)
            /// </summary>
            BranelorUsb = USBBridge,
            /// <summary>
            /// Headstage bus
            /// </summary>
            HS1 = 5,
        }

        /// <summary>
        /// ME2100_HS32 reference electrode switch settings
        /// </summary>
        public enum enMe2100Hs32ReferenceElectrodeSwitch
        {
            /// <summary>
            /// Reference electrode switch is off
            /// </summary>
            Off = 0,
            /// <summary>
            /// Reference electrode selected for connector C channel 8
            /// </summary>
            Ref8 = 1,
            /// <summary>
            /// Reference electrode selected for connector C channel 16
            /// </summary>
            Ref16 = 2,
            /// <summary>
            /// Reference electrode ref24 selected for connector C channel 24
            /// </summary>
            Ref24 = 3,
            /// <summary>
            /// Reference electrode selected for connector C channel 32
            /// </summary>
            Ref32 = 4,
            // switch positions under the names the device code uses
            Channel8 = Ref8,
            Channel16 = Ref16,
            Channel24 = Ref24,
            Channel32 = Ref32,
            None = Off,
            ReferenceElectrodeInput0 = 5,
            ReferenceElectrodeInput1 = 6,
            ReferenceElectrodeInput2 = 7,
            ReferenceElectrodeInput3 = 8,
            SwitchTo32 = 9,
            SwitchTo64 = 10,
            SwitchTo96 = 11,
            SwitchTo128 = 12,
        }

        /// <summary>
        /// MEA connector type
        /// </summary>
        public enum enMEAConnector
        {
            /// <summary>
            /// Undefined connector
            /// </summary>
            Undefined = 0,

            /// <summary>
            /// Standard 68-pin connector (MEA, ePhy and many others).
            /// </summary>
            BRANELOR_Standard_68pin = 1,

            /// <summary>
            /// 60-channel high-speed HS60 connector for the MEA-2100
            /// </summary>
            MEA2100_HS60 = 2,

            /// <summary>
            /// Double 60-channel high-speed HS2x60 connector for the MEA-2100
            /// </summary>
            MEA2100_HS2x60 = 3,

            /// <summary>
            /// 120-channel high-speed HS120 connector for the MEA-2100
            /// </summary>
            MEA2100_HS120 = 4,

            /// <summary>
            /// 256-channel high-speed HS120 connector for the MEA-2100 version 2.0
            /// </summary>
            MEA2100_HS256_v2 = 10,

            /// <summary>
            /// 256-channel high-speed HS120 connector for the MEA-2100 version 3.6
            /// </summary>
            MEA2100_HS256_v3_6w = 12,

            /// <summary>
            /// Integrated MC_USB-MEA64
            /// </summary>
            USB_MEA64_integrated = 5,

            /// <summary>
            /// Integrated MC_USB-MEA256
            /// </summary>
            USB_MEA256_integrated = 6,

            /// <summary>
            /// Standard 37-pin connector (ePhy and many others).
            /// </summary>
            BRANELOR_Standard_37pin = 7,

            /// <summary>
            /// 32-channel ME2100_HS32 connector.
            /// </summary>
            ME2100_HS32 = 8,

            /// <summary>
            ///  ME2100_HS32_v2 connector with 4 reference electrode connectors.
            /// </summary>
            ME2100_HS32_v2 = 14,

            /// <summary>
            ///  ME2100_uPA32 distribution unit.
            /// </summary>
            ME2100_uPA32 = 11,

            /// <summary>
            ///  MEA2100 mini 60-channel high-speed HS60 connector
            ///  </summary>
            MEA2100_Mini_HS60 = 9,

            /// <summary>
            ///  MEA2100 mini 60-channel high-speed HS60_v2 connector
            ///  </summary>
            MEA2100_Mini_HS60_v2 = 13,

            /// <summary>
            ///  MEA2100 mini 120-channel high-speed HS60_v2 connector
            ///  </summary>
            MEA2100_Mini_HS120 = 15,

            /// <summary>
            /// None
            /// </summary>
            None = 1000,
            // connectors under the names the device code uses
            Unknown = 100,
            BRANELOR256_512 = 101,
            Connector2 = 102,
            Connector3 = 103,
            Connector_2x2Square_Zif26 = 104,
            Connector_HeadstageBranelorNotAvailable = 105,
            Connector_Hs158_4Shanks = 106,
            Connector_Hs32 = 107,
            Connector_MEAME21002x0SqrMEAEMed32Ch = 108,
            Connector_MEAME21002x0SqrMEAR8Ch = 109,
            Connector_NotConnected = 110,
            DualConnector = 111,
            LNA = 112,
            LedDriver = 113,
            MCSPCI_MEA256 = 114,
            MCSPCI_MEA6 = 115,
            MCSPCI_MEA60 = 116,
            MCSPCI_MEA64 = 117,
            MEA120 = 118,
            MEA120MLR = 119,
            MEA2100_120 = 120,
            MEA2100_256_A = 121,
            MEA2100_256_B = 122,
            MEA2100_32 = 123,
            MEA2100_Mini = 124,
            MEA256_Me2100_Hs32 = 125,
            MEA60 = 126,
            MEA60_1024Mini = 127,
            NoConnector = 128,
            Unused = 129,
        }

        /// <summary>
        /// Experiment types (all recorded in a single file).
        /// </summary>
        public enum enExperiment
        {
            /// <summary>
            /// Basic experiment
            /// </summary>
            Basic,

            /// <summary>
            /// Compound experiment
            /// </summary>
            Compound,

            /// <summary>
            /// Basic experiment under the name the control panel uses
            /// </summary>
            TemporalRef = Basic,

            /// <summary>
            /// Compound experiment under the name the control panel uses
            /// </summary>
            Series = Compound,

            /// <summary>
            /// No experiment selected
            /// </summary>
            NoSelection = 2
        }

        /// <summary>
        /// Switch recording triggermode
        /// </summary>
        public enum enSwitchRecordingTrigger
        {
            /// <summary>
            /// New data chunk is created by clicking the start/stop button in the offline viewer
            /// </summary>
            ClickIcon = 0,

            /// <summary>
            /// New data chunk is created automatically in a defined time intervall
            /// </summary>
            Timer = 1,

            /// <summary>
            /// New data chunk is created on each rising edge of the external trigger signal.
            /// </summary>
            ExternalTrigger = 2,

            /// <summary>
            /// Recordings are switched by hand (same as ClickIcon)
            /// </summary>
            Manual = ClickIcon,

            /// <summary>
            /// Recordings are switched by hand or after a fixed duration (same as Timer)
            /// </summary>
            ManualOrTimer = Timer,

            /// <summary>
            /// Recordings of a fixed duration (same as Timer)
            /// </summary>
            FixedDurationRecording = Timer,

            /// <summary>
            /// Recordings are switched by a digital input channel (same as ExternalTrigger)
            /// </summary>
            ExternalDigitalChannel = ExternalTrigger,

            /// <summary>
            /// No trigger selected
            /// </summary>
            None = -1
        }

        /// <summary>
        /// Channel routing of a data source: the routing file (name + ".xml") that maps device channels to electrodes
        /// </summary>
        public enum enChannelRouting
        {
            Undefined,
            Standard,
            Row,
            Column,
            Matrix8x8,
            Quarter3x3,
            Quarter2x7Type2,
            Quarter4x5Type2,
            TriplicateHalf,
            TriplicateAlternative,
            TriplicateSplit,
            MEA2100_60_2_L_256_2_R,
            ChannelMergedM64,
            ChannelMergedM128,
            ForceChip1,
            ForceChip2,
            ForceChip3,
            ForceChip4,
            MEA1060_9chipsVersion,
            MEA1060_16chipsVersion,
            MEA1060_LNA,
            MEA1060_Extended9chips,
            MEA1060_Extended16chips,
            MEA1060_ExtendedHS16_CO_StgIF16_StgDIF16,
            ME1500_4_ConnectorSet,
            ME1500_8_ConnectorSet,
            CMOSMEA2D64R1024S1000,
            CMOSMEA2D126R1024S1000,
            CMOSMEA2D4096R1024S1000,
            CMOSMEA2D64R1024S2000,
            CMOSMEA2D126R1024S2000,
            CMOSMEA2D4096R1024S2000,
            CMOSMEA2D26400R12000S5000,
            W2100,
            Off,
            Cluster
        }

        /// <summary>
        /// Files that are used by DataManager to load/save data.
        /// </summary>
        public enum enFileType
        {
            /// <summary>
            /// Raw data
            /// </summary>
            RawData = 0,

            /// <summary>
            /// Result data
            /// </summary>
            Results = 1,

            /// <summary>
            /// Settings
            /// </summary>
            Settings = 2,
        }



    namespace Movie
    {
        /// <summary>
        /// Specifies the format the recording is exported to
        /// </summary>
        public enum enMovieType 
        {
            /// <summary>
            /// Avi Movie
            /// </summary>
            AVI,

            /// <summary>
            /// Basic movie type (same as AVI)
            /// </summary>
            basic = AVI
        };

    }
}
