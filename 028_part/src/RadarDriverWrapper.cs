    #region NoDelete
    //为了类型匹配上层系统
    #region SimuOut
    public struct SimuOut
    {
        public double lon;
        public double lat;
        public double alt;
        public double phi;
    }
    #endregion
    #region FS_Data
    public struct FS_Data
    {
        /// <summary>
        /// FS_Data only wraps one SimuOut; callers reach position through Output.
        /// </summary>
        public SimuOut Output;
    }

    #endregion
    public enum SimulationStart
    {
        /// <summary>
        /// Star is the start command with value 0; the spelling stands as declared, and renaming it
        /// changes every caller that uses it by name.
        /// </summary>
        Star = 0,
        Pause = 1,
        Resume = 2,
        Stop = 3
    }
    public enum TaskSourceEnum
    {
        NA = 0, //无任务来源
        Pre_takeoffmissionplanning = 1, //起飞前任务规划
        UpperChainOfCommand = 2, //上级指挥链路
        Captain = 3, //长机
        Attack = 4, //攻击站
        Detect = 5  //探测机
    }
    public enum TaskTypeEnum
    {
        DetectTarget = 0, //探测目标
        DetectArea = 1,        //探测区域
        AttackPreLaunch = 2,//攻前导引
        AttackPostLaunch = 3  //攻后导引
    }
    public enum DetectRoleEnum
    {
        /// <summary>
        /// Invalid (0) places no role limit, and per its comment can cancel a task shared by
        /// several aircraft.
        /// </summary>
        Invalid = 0,             //不限（可取消多机情况下的任务）
        Master = 1,       //协调主机
        Slave = 2,        //配合机
        RadarTransmitter = 3,       //雷达发射机
        RadarReceiver = 4,       //雷达接收机
        Computer = 5       //解算机
    }
    public enum AttackRoleEnum
    {
        /// <summary>
        /// This enum has no zero member, so a default-initialised field of this type holds a value
        /// that matches no role.
        /// </summary>
        MissileLauncher = 1,                 //武器攻击运载工具（发射机）
        MissileGuidance = 2,          //导弹制导运载工具（制导机）
        RelayGuidance = 3          //接力制导运载工具
    }
    public enum AttackTaskStylesEnum
    {
        NA = 0,
        Self = 1,
        Other = 2,
        Relay = 3
    }
    public enum AttackTaskWeaponryTypeEnum
    {
        NA = 0,
        PL16 = 1
    }
    public enum EDEFENCEDIREnum
    {
        DEFENCEDIR_AUTO = 0,
        DEFENCEDIR_ALL = 1,
        DEFENCEDIR_FRONT = 2,
        DEFENCEDIR_BACK = 3,
        DEFENCEDIR_FLEFT = 4,
        DEFENCEDIR_FRIGHT = 5
    }
    // "long" values used as enumerated constants. 
    public enum TaskPriorityEnum
    {
        NA = 0, //无
        One = 1, //1
        Two = 2, //2
        Three = 3, //3
        Four = 4, //4
        Five = 5, //5
        Six = 6, //6
        Seven = 7, //7
        Eight = 8 //8
    }

    public enum DetectingTaskExecutionStylesEnum
    {
        NA = 0, //无

        //=================================雷达组网模式-----
        SARD = 1,//“大区域搜索—> 雷达搜索” SARD[Search Area Radar Detection]
        SAEWD = 2,//“大区域搜索—> 搜索+测向”  SAEWD [Search Area Electronic WarFare Detection]
        SAPD = 3,//“大区域搜索—> 搜索+定位”   SAPD[Search Area Passive Locate Detection]
        RCRS = 4,//“区域跟踪 —>搜索”              RCRS[Region Continuous Radar Search]
        RCTD = 5,//“区域跟踪 —>搜索+定位”       RCTD[Region Continuous Tracking Detection]
        RCRE = 6,//“区域跟踪 —>搜索+测向”       RCRE[Region Continuous Radar Monitoring Receiver]
        DSL = 7,//“双机搜索定位”                          DSL[Dual station search lock mode]
        /// <summary>
        /// Values 8 to 10 are for internal use only and are not meant to be offered as tasking
        /// styles.
        /// </summary>
        DualESMLoc = 8,   //双机USMLOC  内部使用
        DualHGSearch = 9,   //双红光搜索  内部使用
        DualHGLoc = 10,  //双红光LOC   内部使用
        OSQS = 11,//“单机光电快搜" OSQS[One Photoelectric Quick Search]
        OSQL = 12, //"单机光电精搜" OSQL [One Photoelectric Quik LOC]
        HGESMR = 13, //红光之间电磁干扰收集
        OGRR = 14,//光电之间定位基线误差补偿 ，红光需要
    }
    // "long" values used as enumerated constants. 
    public enum RdrDisMeasureEnum
    {
        Enum_RdrDisMeasure_NA = 0,
        /// <summary>
        /// Members map in order onto range scales, with NA at 0; the code, not the number in the
        /// name, is what gets sent.
        /// </summary>
        Enum_RdrDisMeasure_20 = 1,
        Enum_RdrDisMeasure_40 = 2,
        Enum_RdrDisMeasure_60 = 3,
        Enum_RdrDisMeasure_80 = 4,
        Enum_RdrDisMeasure_120 = 5,
        Enum_RdrDisMeasure_160 = 6,
        Enum_RdrDisMeasure_240 = 7,
        Enum_RdrDisMeasure_320 = 8,
        Enum_RdrDisMeasure_480 = 9,
        Enum_RdrDisMeasure_640 = 10,
    }
    // "long" values used as enumerated constants. 
    public enum RdrPRFTypeEnum
    {
        Enum_PRFType_AUTO = 0,
        Enum_PRFType_HPRF = 1,
        Enum_PRFType_MPRF = 2,
        Enum_PRFType_LPRF = 3,
        Enum_PRFType_SMALL = 4,
    }
    // "long" values used as enumerated constants. 
    public enum RdrRadiateEnum
    {
        Enum_RdrRadiate_Off = 0,
        Enum_RdrRadiate_On = 1,
    }
    // "long" values used as enumerated constants. 
    public enum RdrStateEnum
    {
        Enum_RdrState_Off = 0,
        Enum_RdrState_On = 1,
    }
    // "long" values used as enumerated constants. 
    public enum RdrTgtTypeEnum
    {
        Enum_RdrTgtType_Scan = 0,
        Enum_RdrTgtType_Track = 1,
    }
    // "long" values used as enumerated constants. 
    public enum RdrTrackStateEnum
    {
        Enum_RdrTrackState_Unstab = 0,
        Enum_RdrTrackState_Stab = 1,
        Enum_RdrTrackState_Memory = 2,
    }
    // "long" values used as enumerated constants. 
    public enum RdrWorkModeEnum
    {
        Enum_RdrWorkMode_NA = 0,
        Enum_RdrWorkMode_STBY = 1,
        Enum_RdrWorkMode_BIT = 2,
        Enum_RdrWorkMode_RWS = 3,
        Enum_RdrWorkMode_VS = 4,
        Enum_RdrWorkMode_BS = 5,
        Enum_RdrWorkMode_HA = 6,
        Enum_RdrWorkMode_VERT = 7,
        Enum_RdrWorkMode_SA = 8,
        Enum_RdrWorkMode_SL = 9,
        Enum_RdrWorkMode_TWS = 10,
        Enum_RdrWorkMode_TAS = 11,
        Enum_RdrWorkMode_STT = 12,
        Enum_RdrWorkMode_MTT = 13,
        Enum_RdrWorkMode_RA = 14,
        Enum_RdrWorkMode_PDL = 15,
        Enum_RdrWorkMode_RBM = 16,
        Enum_RdrWorkMode_DBS = 17,
        Enum_RdrWorkMode_SAR = 18,
        Enum_RdrWorkMode_FRZ = 19,
        Enum_RdrWorkMode_GMTI = 20,
        Enum_RdrWorkMode_GMTT = 21,
        Enum_RdrWorkMode_AGR = 22,
        Enum_RdrWorkMode_SEA1 = 23,
        Enum_RdrWorkMode_SEA2 = 24,
        Enum_RdrWorkMode_STWS = 25,
        Enum_RdrWorkMode_STAS1 = 26,
        Enum_RdrWorkMode_STAS2 = 27,
        Enum_RdrWorkMode_SSTT = 28,
        Enum_RdrWorkMode_SMTT = 29,
        Enum_RdrWorkMode_TA = 30,
        Enum_RdrWorkMode_TF = 31,
        Enum_RdrWorkMode_WA = 32,
        Enum_RdrWorkMode_BCN = 33,
        Enum_RdrWorkMode_BCA = 34,
        /// <summary>
        /// The value jumps from 34 to 37; 35 and 36 are unused, so new modes must not reuse them
        /// casually.
        /// </summary>
        Enum_RdrWorkMode_BD = 37,
    }
    // "long" values used as enumerated constants. 
    public enum RdrWorkStateEnum
    {
        Enum_RdrWorkState_AToA = 0,
        Enum_RdrWorkState_AToG = 1,
        Enum_RdrWorkState_AToS = 2,
    }
    #endregion

    #region RadarLibrary
    public class RadarLibrary
    {
        /// <summary>
        /// These raw pointers refer to native model memory, so every access needs an unsafe context
        /// and the memory's lifetime is managed outside the garbage collector.
        /// </summary>
        private unsafe FireCtrlRdrModel* fireCtrlRdrModel;
        private unsafe SRdrInputInfo* inModel;
        private unsafe SRdrOutputInfo* outInfo;
        private unsafe SMissileOutputInfo* outMissile;
    }
    #endregion
