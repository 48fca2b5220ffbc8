/*
 * Shared definitions used across the recorder: language codes, file-list kinds, the copy-data
 * message type, the scheduler task and its target, launcher and update error codes, record-timer
 * actions, reservation parameters and colour themes. Most values are explicit, so their numbers,
 * not their order, carry the meaning.
 */
using System.ComponentModel;

namespace WpfApplication
{
	#region Language Type
	/// <summary>
	/// App.SetLang maps KOR, JPN and ENG to cultures, and GetLang maps them back. ETC = 71 is what
	/// GetLang returns for any other culture. Each Description attribute gives the value a Korean
	/// display name.
	/// </summary>
	public enum Lang
	{
		[Description("한국어")]
		KOR = 1,
		[Description("일본어")]
		JPN = 2,

		[Description("영어")]
		ENG = 3,
		[Description("중국어 번체")]
		CHT = 4,
		[Description("중국어 간체")]
		CHS = 5,
		[Description("러시아어")]
		RUS = 6,
		[Description("스페인어")]
		ESP = 7,
		[Description("기타")]
		ETC = 71,
	}
	#endregion

	#region Find File Type
	/// <summary>
	/// Numbered 0, 1, 2 in listed order, so inserting a member shifts the values after it.
	/// </summary>
	public enum FileNameListType
	{
		FNLT_MAIN = 0,
		FNLT_SCHEDULER,
		FNLT_SCHEDULER_RADIKO
	};
	#endregion

	/// <summary>
	/// App sends MCDT_RADIKO (0) as the message type when passing a programme address to the
	/// running copy.
	/// </summary>
	public enum MYCOPYDATATYPE
	{
		MCDT_RADIKO = 0,
	};

	#region Scheduler
	/// <summary>
	/// Date, time and duration are kept as strings; nothing here checks their format.
	/// </summary>
	public struct TaskStruct
	{
		public int nID;
		public int nCount;
		public TaskTarget target;
		public string sName;
		public string sDate;
		public string sTime;
		public string sDuration;
		public string sChannel;
	}

	/// <summary>
	/// Implicit values 0 to 3 in listed order.
	/// </summary>
	public enum TaskTarget
	{
		TT_PCSPEAKER = 0,
		TT_MIC,
		TT_STREAMING,
		TT_BROADCAST
	}

	/// <summary>
	/// The codes are not contiguous. Codes 51 to 55 refine the server-version-file failure 8, and
	/// 888 and 999 stand apart from the rest, so ranges of these values do not group related
	/// errors.
	/// </summary>
	public enum ERROR_CODE
	{
		EC_NONE					= 0,  // 오류 없음 
		EC_PARAM_SYNTAX_ERR	   = 1,   // 명령 인수 구문 오류 
		EC_PARAM_TAG_ERR	      = 2,   // 명령 인수 TAG 오류 
		EC_PARAM_COMMAND_ERR	 = 3,	// 명령 인수의 명령이 올바르지 않음 
		EC_OFFLINE				= 5,  // 인터넷 연결이 불가능 한 상태 
		EC_USER_CANCELED		  = 6,  // 사용자(Does not exist 및 ini상)에 의한 작업 취소 
		EC_DOMODALFAIL			= 7,  // DoModalProcess 실패 
		EC_INVALID_SERVER_VERSIONFILE  = 8,  // 서버 버전파일이 없거나 파일 포멧 오류(wininetset false 처리로 인함) 
	  EC_INVALID_SERVER_VERSIONFILE1 = 51,  // 서버 버전파일이 없거나 파일 포멧 오류(구체적으로! 파일없음) 
	  EC_INVALID_SERVER_VERSIONFILE2 = 52,  // 서버 버전파일이 없거나 파일 포멧 오류(구체적으로! GETPRODUCTVERSION실패) 
	  EC_INVALID_SERVER_VERSIONFILE3 = 53,  // 서버 버전파일이 없거나 파일 포멧 오류(구체적으로! ProductDetail 실패모드XML정보없음,진행불가) 
	  EC_INVALID_SERVER_VERSIONFILE4 = 54,  // 서버 버전파일이 없거나 파일 포멧 오류(구체적으로! ProductDetail 실패모드 RESOURCENAME 다운못받음) 
	  EC_INVALID_SERVER_VERSIONFILE5 = 55,  // 서버 버전파일이 없거나 파일 포멧 오류(구체적으로! ProductDetail에서 XML정보가 없을 경우 HTMLAGENT 실패) 
		EC_INVALID_PROGID		= 11,  // 유효하지 않는 PROGID, 등록(RegisterProgram)실패 
		EC_INVALID_LAUNCHER_VERSION	= 12,  // 유효하지 않는 런처버전(상위버전 요구) 
		EC_FAILED_TO_INSTALL		= 13,  // 다운로드 된 Download File 내에 Setup실패 
		EC_FAILED_TO_LAUNCH		 = 14,	// 프로그램(File) Launcher실패 
		EC_INVALID_REG_POS		  = 15,  // 유효하지 않는 레지스트리 pos, 레지스트리 정보(SubKey) 유효성 체크 실패(dwBranchCode != 0) 
		EC_CANTGET_PROG_PATH		 = 16,	// 프로그램(File) 경로 문제 
		EC_CANTFIND_EXE_NAME		 = 17,	// 프로그램(File) 이름 문제 
		EC_CANTFIND_INI_NAME		 = 18,	// Family File(설정 원본 - xml) 이름 문제 
		EC_INVALID_LOCAL_FILE_VERSION = 19,  // 프로그램(File) 버전 문제 
		EC_INVALID_PROG_VERSION   = 20,  // ProgID로 등록/설치된 프로그램(File) 버전 문제 
		EC_FAILED_TO_INSTALL2	 = 21,	// 패스워드가 걸려있는 파일 설치 문제(미사용) 
	  EC_FAILED_TO_INSTALL3	 = 23,  // 패스워드가 걸려있는 파일 설치 문제(설치에 필요한 정보가 없이 실행) 
		EC_INVALID_INSTALL_INFO   = 24,  // 구성품 설치시 필요한 정보가 파라미터에 없을때 발생(g_dalnetroWeb.exe 참고) 
		EC_UPDATE_FAILED			= 30,  // 업데이트 실패(Web Update) 
		EC_NOTINSTALLED			 = 40,  // 지원 버전 레지스트리 없음. 즉 진행 할 수 없음 ,  
		EC_OLDVERSION			   = 41,  // 설치된 버전이 낮음 
		EC_MINOROLDVERSION		  = 42,  // 설치된 버전이 같은 메이버 버전이지만 지원하는 마이너 버전 보다 낮음 
		EC_BUILDOLDVERSION		  = 43,  // 설치된 버전이 같은 메이너, 마이너 버전이지만 지원하는 빌드 버전보다 낮음 
		EC_DISABLEDVERSION		  = 44,  // 설치된 버전이 실행이 불가능 한 버전 
		EC_LAUNCHER_INI_OPEN_FAIL = 60,  // 런쳐실행을 위한 LauncherV3.ini  파일의 문제 
		EC_ETC					= 99,  // 기타 문제 
		// ------ 대기시간 초과 timeout ------
		EC_WaitForSingleObject_TIMEOUT = 888,
		// ------ 아래의 오류코드는 exe에서 자체적으로 설정함-----
		EC_GRLAUNCHERLAUNCHFAIL		= 999,  // 런쳐 프로그램 실행 문제
	};
	#endregion

	#region RecordTimer
	/// <summary>
	/// Implicit values 0 to 4 in listed order.
	/// </summary>
	public enum RECTIMERTYPE
	{
		RECTIMERTYPE_RECPAUSE,
		RECTIMERTYPE_RECSTOP,
		RECTIMERTYPE_PROGRAMOFF,
		RECTIMERTYPE_SLEEPMODE,
		RECTIMERTYPE_PCSHUTDOWN,
	};
	#endregion

	public struct Param	// 녹화 예약 파라미터 
	{
		public string title;
		public string begin;
		public string finish;
		/// <summary>
		/// One flag per weekday, Monday to Sunday.
		/// </summary>
		public bool bMonday;
		public bool bTuesday;
		public bool bWednesday;
		public bool bThursday;
		public bool bFriday;
		public bool bSaturday;
		public bool bSunday;
		public string channelname;
		public string url;	// if url이 있다면 라디오 방송예약 / null != url
		public bool bNow;	// 지금 바로 시작 체크
	};

	/// <summary>
	/// App.SetTheme loads a design file for each of these two values.
	/// </summary>
	public enum THEME	
	{ 
		THEME_DEFAULT,
		THEME_DARK, 
	};
}
