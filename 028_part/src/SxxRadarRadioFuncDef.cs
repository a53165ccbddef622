/*
 * Plain value types that describe a radar simulation's inputs, configuration, commands and
 * outputs, with no behavior of their own. Several nest by value: SECCMInfoStruct holds an
 * SActiveJamInfoStruct, which holds noise and drag sub-structs plus an array of false-target
 * entries. SRdrCtrlCmdInfoStruct holds the work and antenna parameter structs, and
 * SRdrTgtInfoStruct holds three S3DCoordStruct vectors. Because these are structs, assigning one
 * copies every value field, but the array and string fields are references, so the copies share
 * the same array or string object. No field has an initializer, so a default instance is all
 * zeros, false and null.
 */
using System;

    #region Struct Define
    #region 3D坐标结构体
    /// <summary>
    /// Reused for position, velocity and acceleration in SRdrTgtInfoStruct. The struct carries no
    /// unit or frame, so what m_fX, m_fY and m_fZ mean depends on the field that holds it.
    /// </summary>
    public struct S3DCoordStruct
    {
        public double m_fX;
        public double m_fY;
        public double m_fZ;
    }
    #endregion
    #region SAirTargetInfoStruct
    //空中目标信息
    public struct SAirTargetInfoStruct
    {
        public UInt32 m_ID;                     //平台ID
        /// <summary>
        /// Struct fields have no initializers, so m_fRCS reads 0, not 0.1, until whoever fills the
        /// struct assigns it.
        /// </summary>
        public float m_fRCS;                    //…….RCS大小，默认值0.1
        public float m_fVn;					 //北向速度
        public float m_fVe;					 //东向速度
        /// <summary>
        /// Velocity and acceleration are split into north, east and down components, so a target
        /// climbing at 10 m/s has m_fVd = -10.
        /// </summary>
        public float m_fVd;					 //地向速度
        public float m_fAn;					 //北向加速度
        public float m_fAe;					 //东向加速度
        public float m_fAd;					 //地向加速度
        public float m_fYaw;					 //偏航角
        public float m_fPitch;					 //俯仰角
        public float m_fRoll;					 //横滚角
        public float m_fRangeRadial;			 //目标距离
        public float m_fVelcRadial;			 //目标速度
        public float m_fTargetAz;              //目标方位
        public float m_fTargetEl;              //目标俯仰
        public float m_fTargetPlaneAz;         //目标平面上方位    
        public float m_fTargetPlaneEl;         //目标平面上俯仰
        public UInt32 uiIFF;                     //敌我识别
        /// <summary>
        /// Position is double here, while SSelfPlaneInfoStruct stores its own position as float, so
        /// copying between the two widens or narrows precision.
        /// </summary>
        public double fLongitudeDeg;           //经度
        public double fLatitudeDeg;            //纬度
        public double fHeight;                 //高度
    };
    #endregion
    #region SECCMInfoStruct
    //电子反干扰消息
    public struct SECCMInfoStruct
    {
        /// <summary>
        /// This sender ID and m_ActiveJamInfo.m_SendID are separate fields, and nothing in these
        /// types keeps them equal.
        /// </summary>
        public UInt16 m_SendID;                           //发送方ID
        public SActiveJamInfoStruct m_ActiveJamInfo;      //有源干扰信息
    };
    #endregion
    #region SActiveJamInfoStruct
    //有源干扰信息
    public struct SActiveJamInfoStruct
    {
        public UInt32 m_TimeStamp;      //时间戳
        public UInt16 m_SendID;         //发送方ID
        /// <summary>
        /// As a UInt16, the receiver ID spans 0 to 65535, and 0xffff is that top value. That leaves
        /// 0 to 65534 for addressing a single radar, so a platform ID held as UInt32 elsewhere must
        /// fit in this range to be addressed.
        /// </summary>
        public UInt16 m_RecvID;         //接受方ID，注意：若为0xffff，则指明对所有雷达均有效
        public bool m_bJammed;         //被干扰标志
        public bool m_bNoiseJammed;    //噪声干扰标志
        public bool m_bDecoyJammed;    //假目标干扰标志
        public bool m_bFalseJammed;    //欺骗干扰标志
        public bool m_bIngeniousJammed;//巧妙干扰标志
        public float m_fPower;          //干扰功率(mw)
        public float m_fNoiseJamPower; //压制性干扰功率(mw)
        public float m_fFalseJamPower; //欺骗性干扰功率(mw)
        public float m_fDragJamPower;  //拖引式有源干扰功率(mw)
        public float m_fFreq;           //干扰频率(MHz)
        public SNoiseJamInfoStruct m_NoiseJamInfo;  //噪声干扰信息
        public SDragJamInfoStruct m_DragJamInfo;    //拖引 信息
        /// <summary>
        /// The count and the array below are independent. The array is a reference that is null in
        /// a default instance, and its length is not tied to m_FalseTgtNum, so code reading the
        /// entries needs to be bounded by both.
        /// </summary>
        public UInt16 m_FalseTgtNum;                                      //假目标数量
        public SFalseJamInfoStruct[] m_FalseJamInfo;                      //创建十个欺骗假目标
    };
    #endregion
    #region SNoiseJamInfoStruct
    //噪声信息
    public struct SNoiseJamInfoStruct
    {
        public float m_fPower;           //噪声干扰强度
        public int m_eNoiseSignalStyle; //噪声信号样式
        public float m_fBandWidth;       //带宽
    };
    #endregion
    #region SDragJamInfoStruct
    //拖引信息
    public struct SDragJamInfoStruct
    {
        public float m_fPower;  //拖引干扰强度(mw)
        public float m_fDragTim; //拖引发生时间(s)
        /// <summary>
        /// Distances mix units: m_fDragDis is in km while the gate range m_R0 is in m, so comparing
        /// them needs a factor of 1000, e.g. 2 km against 2000 m.
        /// </summary>
        public float m_fDragDis; //拖引发生距离(km)
        public float m_fDragVel; //拖引速度(m/s);
        public float m_R0;       //波门距离(m)
        public float m_v0;       //波门速度(m/s)
    };
    #endregion
    #region SFalseJamInfoStruct
    //欺骗信息
    public struct SFalseJamInfoStruct
    {
        public float m_fPower;
        public UInt16 m_FalseTgtID;           //被欺骗假目标ID
        public float m_fTimeDelayGap;        //时延间隔 
        public float m_fFreqGap;             //频差间隔
    };
    #endregion
    #region SSelfPlaneInfoStruct
    //自身飞机信息
    public struct SSelfPlaneInfoStruct
    {
        public UInt32 m_ID;                       //平台ID
        public float m_fLon;					    //平台经度（角度
        public float m_fLat;					    //平台纬度（角度）
        public float m_fHgt;					    //高度
        public float m_fVn;					    //北向速度
        public float m_fVe;					    //东向速度
        public float m_fVd;					    //地向速度
        public float m_fAn;					    //北向加速度
        public float m_fAe;					    //东向加速度
        public float m_fAd;					    //地向加速度
        public float m_fYaw;					    //偏航角
        public float m_fPitch;					    //俯仰角
        public float m_fRoll;					    //横滚角
    }
    #endregion
    #region SRdrIniInfoStruct
    public struct SRdrIniInfoStruct
    {
        /// <summary>
        /// A string is a reference, so a default instance holds null here rather than a path.
        /// </summary>
        public String m_strConfigAddress;                 //配置文件路径
        public double m_fTime;
        public double m_fSimStep;
        public double m_fGain_dB;                    //天线增益
        public double m_fGainslc_dB;                 //旁瓣区增益
        public double m_fGainfslc_dB;                //副瓣区增益
        public double m_fWaveLength;                 //工作波长
        public double m_fWeapon;				     //武器消耗因子
        public double m_fAzLimitAngle;			     //探测方位限
        public double m_fElLimitAngle;			     //探测俯仰限
        public double m_RadarPt;				     //发射功率
        public double m_fFreq;                       //数据读取数据
        public double m_fFreqMAX;                    //雷达高点频率
        public double m_fFreqMIN;                    //雷达低点频率
        public double m_fFAWidth;                    //雷达波形带宽
        /// <summary>
        /// These are stored as int. The valid codes are 1 to 5 for LandTypeEnum and 1 to 16 for
        /// AtmosphereTypeEnum, so the default 0 matches no member of either enum.
        /// </summary>
        public int m_eLandType;					 //地形类型
        public int m_eAtmosphereType;			     //大气传播特性 
        public double m_fSuppresionJamCoefficent;    //旁瓣抑制系数
        public double m_fECCMfactorNoiseJamming;         //电子反干扰 抑制噪声干扰能力 因子
        public double m_fECCMfactorFalseJamming;       //电子反干扰 抑制欺骗干扰能力 因子
        public double m_fECCMfactorDecoyJamming;		//电子反干扰 抑制诱饵干扰能力 因子
    };
    #region LandTypeEnum
    //地形分类
    public enum LandTypeEnum
    {
        Enum_LandType_Plain = 1,		//平原	  
        Enum_LandType_Desert = 2,	//沙漠	  
        Enum_LandType_Hill = 3,		//丘陵	  
        Enum_LandType_Forest = 4,		//森林	  
        Enum_LandType_City = 5		//城市
    }
    #endregion
    #region AtmosphereTypeEnum
    //大气条件
    public enum AtmosphereTypeEnum
    {
        Enum_AtmosphereType_1 = 1,
        Enum_AtmosphereType_2 = 2,
        Enum_AtmosphereType_3 = 3,
        Enum_AtmosphereType_4 = 4,
        Enum_AtmosphereType_5 = 5,
        Enum_AtmosphereType_6 = 6,
        Enum_AtmosphereType_7 = 7,
        Enum_AtmosphereType_8 = 8,
        Enum_AtmosphereType_9 = 9,
        Enum_AtmosphereType_10 = 10,
        Enum_AtmosphereType_11 = 11,
        Enum_AtmosphereType_12 = 12,
        Enum_AtmosphereType_13 = 13,
        Enum_AtmosphereType_14 = 14,
        Enum_AtmosphereType_15 = 15,
        Enum_AtmosphereType_16 = 16,
    }
    #endregion
    #endregion
    #region SRdrAntennaParaStruct
    public struct SRdrAntennaParaStruct//天线参数
    {
        public double m_fAziScanCent;//方位扫描中心指向
        public double m_fEleScanCent;//俯仰扫描中心指向
        public double m_fAziRang;//扫描方位范围
        public double m_fEleRang;//扫描俯仰范围
        public int m_iScanLine; //线数
        public int m_iScanRate;//扫描速度
        public double m_fWaveAzi;//波束宽度
        public double m_fWaveEle;
    };
    #endregion
    #region SRdrWorkParaStruct
    /// <summary>
    /// A default instance is all zeros, which reads as radar off, not radiating, air-to-air, work
    /// mode NA, range NA and PRF AUTO.
    /// </summary>
    public struct SRdrWorkParaStruct        //工作参数
    {
		public RdrStateEnum m_eRdrState;//指示雷达接通、断开状态：On,Off
		public RdrRadiateEnum m_eRdrRadiate;//指示雷达开机、关机状态：On,Off
		public RdrWorkStateEnum  m_eRdrWorkState;//工作状态:AToA,AToG,AToS
		public RdrWorkModeEnum  m_eRdrWorkMode;//工作模式
		/// <summary>
		/// The stored value is an ordinal, not a distance, and the number is carried in the member
		/// name. So 5 selects Enum_RdrDisMeasure_120, while a raw cast of 120 matches no member.
		/// </summary>
		public RdrDisMeasureEnum  m_eRdrDisMeasure;//量程，Km
		public RdrPRFTypeEnum  m_eRdrPRFType;//PRF 
    };
    #endregion
    #region SRdrCtrlCmdInfoStruct
    public struct SRdrCtrlCmdInfoStruct //雷达控制命令输入信息
    {
        public SRdrWorkParaStruct m_RdrWorkPara; //工作参数
        public SRdrAntennaParaStruct m_RdrAntennaPara; //天线参数
        /// <summary>
        /// Entries are UInt16, the same width as SRdrTgtInfoStruct.m_uTrueTgtID, so values from
        /// that field fit without narrowing. The array is null until it is assigned.
        /// </summary>
        public UInt16[] m_vAttacklist;           //攻击目标列表
        public bool m_bRadManuLokedFlag; //雷达手工锁定状态
        public bool m_bAntennaInializeFlag; //雷达天线初始化状态
        public double m_fVelGate;    //速度门
        public double m_fAzBD;  //锁定波厂方位
        public double m_fElBD;   //锁定波门俯仰
        public double m_fTimeGapBD; //起始搜索时间
        public double m_fGuidePeriod; // 导引周期
    }
    #endregion
    #region SMissileInfoStruct
    public struct SMissileInfoStruct
    {
        public UInt32 m_ID;//导弹ID
        public float m_fRangeRadial;//导弹距离信息
        public float m_fVelcRadial;//导弹速度信息
        public float m_fAzI;//导弹方位
        public float m_fElI;//导弹俯仰
        public float m_fGuiTimeIni; //导引时间
        public bool m_bIsNew;//导弹新旧状态
    }
    #endregion
    #region SRdrTgtInfoStruct
    /// <summary>
    /// The values match RdrTgtTypeEnum (0 scan, 1 track), so casting between the two through the
    /// integer value keeps the meaning.
    /// </summary>
    public enum Enum_RdrTgtTypeEnum
    {
        Enum_RdrTgtType_Scan = 0x00,     //目标为搜索目标
        Enum_RdrTgtType_Track = 0x01//目标为跟踪目标
    }
    /// <summary>
    /// The values match RdrTrackStateEnum (0 unstable, 1 stable, 2 memory), so a cast through the
    /// integer value maps each state onto its counterpart.
    /// </summary>
    public enum Enum_RdrTrackStateEnum
    {
        Enum_RdrTrackState_Unstab = 0x00,//搜索未稳
        Enum_RdrTrackState_Stab = 0x01,//搜索已稳
        Enum_RdrTrackState_Memory = 0x02//记录态
    }
    public struct SRdrTgtInfoStruct			//目标态势信息
    {
        public UInt16 m_uTrueTgtID;			//目标代号
        public UInt16 m_TgtLot; 		//目标批号
        public UInt32 m_JamType;				//干扰方式
        public Enum_RdrTgtTypeEnum m_eRdrTgtType;		//目标类型
        public Enum_RdrTrackStateEnum m_eTrackState;	//目标状态
        public bool m_bTgtState;				//目标运动状态
        public double m_fTgtRCS;                     //目标的RCS值大小
        public double m_fTgtRange;                   //目标距离
        public double m_fTgtRadialVel;               //目标速度
        public double m_fTgtAzGeo;			    //目标方位
        public double m_fTgtElGeo;			    //目标俯仰
        public double m_fTgtAzi;			//目标在载机天线方位指向上的角度
        public double m_fTgtEle;			//目标在载机天线俯仰指向上的角度
        public double m_fTgtLon;			//目标经度
        public double m_fTgtLat;			//目标纬度
        public double m_fTgtHgt;			//目标高度
        public double m_fTgtCourse;			//目标航向
        public S3DCoordStruct m_TgtPos;		    //目标位置
        public S3DCoordStruct m_TgtV;		    //目标速度
        public S3DCoordStruct m_TgtAcce;		//目标加速度
        public double m_fExtraPeriod;			//MTT余跟踪时间

        public double m_fRangeCOV;			//目标距离精度
        public double m_fAZCOV;			    //方位精度 目标跟踪误差协方差的方位角照
        public double m_fELCOV;			    //目标俯仰精度,目标跟踪误差协方差的俯仰角
        public double m_fVelCOV;			//目标速度精度
        public double m_fNvCOV;			    //目标速度精度
        public double m_fEvCOV;			    //目标速度精度
        public double m_fDvCOV;			    //目标速度精度
    }
    #endregion
    #region SRdrRadiationInfoStruct
    /// <summary>
    /// The frequency bounds are two independent fields. The struct does not enforce m_fFreqRangeL ≤
    /// m_fFreqRangeU, so whoever writes them must keep that order.
    /// </summary>
    public struct SRdrRadiationInfoStruct//雷达输出
    {
        public bool RFSwitch;//频率开1关0
        public int WorkMod;
        public float m_fFreqRangeU;  //发生源的最大工作频率
        public float m_fFreqRangeL;  //发生源的最小工作频率
        public float m_fPulseWidth;         //脉冲宽度
        public float m_PRI;         //脉冲PRI
        public float BW;           //带宽
        public int Mode;          //干扰模式，典模式
        public float m_fArriveRadiationIns;   //发射角度
        /// <summary>
        /// The platform ID is an int here, while the other structs use UInt32 or UInt16. A UInt32
        /// ID above int.MaxValue (2147483647) wraps to a negative value on an unchecked cast.
        /// </summary>
        public int m_PlatID;         //干扰机ID
        public bool b_RdrRadiationFlag;
    }
    #endregion
    #endregion
