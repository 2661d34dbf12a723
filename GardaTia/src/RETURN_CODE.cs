namespace GardaTia
{
    public enum RETURN_CODE
    {

        /// <summary>
        /// Zero means success. Every nonzero value is a status or an error, even where its name
        /// reads like success, as with BLOCK_TRANSFER_SUCCESS and CM100_WITHOUT_ERROR.
        /// </summary>
        RETURN_CODE_DO_SUCCESS = 0x0, // |SUCCESS|Command processed successfully. (reader interfaces, account management, Remote Key Injection, firmware, etc)
        RETURN_CODE_ERR_DISCONNECT = 0x1,                            /*!< 1 - Disconnected*/
        RETURN_CODE_ERR_CMD_RESPONSE = 0x2,                          /*!< 2 - Command response error*/
        RETURN_CODE_ERR_TIMEDOUT = 0x3,                              /*!< 3 - Command timedout*/
        RETURN_CODE_ERR_INVALID_PARAMETER = 0x4,                     /*!< 4 - Invalid parameter*/
        /// <summary>
        /// Codes 5 to 8 tell the caller which subsystem is already busy, so the caller can retry
        /// after that subsystem finishes.
        /// </summary>
        RETURN_CODE_SDK_BUSY_MSR = 0x5,                              /*!< 5 - Busy*/
        RETURN_CODE_SDK_BUSY_PINPAD = 0x6,                           /*!< 6 - Busy*/
        RETURN_CODE_SDK_BUSY_CTLS = 0x7,                             /*!< 7 - Busy*/
        RETURN_CODE_SDK_BUSY_EMV = 0x8,                              /*!< 8 - Busy*/
        RETURN_CODE_ERR_OTHER = 0x9,
        RETURN_CODE_FAILED = 0xa,
        RETURN_CODE_NOT_ATTACHED = 0xb,                              /*!< 11 - No audio jack is plugged in*/
        RETURN_CODE_MONO_AUDIO = 0xc,                                /*!< 12 - A mono audio device is plugged in*/
        RETURN_CODE_CONNECTED = 0xd,                                 /*!< 13 - Device has already been connected*/
        RETURN_CODE_LOW_VOLUME = 0xe,                                /*!< 14 - Volume is too low*/
        RETURN_CODE_CANCELED = 0xf,                                  /*!< 15 - The caller asked to cancel*/
        RETURN_CODE_INVALID_STR = 0x10,                              /*!< 16 - Passed string is empty or invalid*/
        RETURN_CODE_NO_FILE = 0x11,                                  /*!< 17 - File not found*/
        RETURN_CODE_INVALID_FILE = 0x12,                             /*!< 18 - File format error*/
        RETURN_CODE_HOST_UNREACHABLE = 0x13,                         /*!< 19 - Can't access remote key injection host*/
        RETURN_CODE_RKI_FAILURE = 0x14,                              /*!< 20- Remote key injection failed -- new for v3.10.0*/
        RETURN_CODE_MISSING_DLL = 0x15,                              /*!< 21 - A required DLL was not found or failed to load*/
        RETURN_CODE_BLOCK_TRANSFER_SUCCESS = 0x16,                   /*!< 22 - Block transfer succeeded*/
        RETURN_CODE_SDK_BUSY_FIRMWARE_UPDATE = 0x17, /*!< 23 - Firmware update busy*/
        RETURN_CODE_APPLYING_FIRMWARE_UPDATE = 0x18,                 /*!< 24 - Firmware downloaded, applying firmware update */
        /// <summary>
        /// 0x1c01 to 0x1c05 are remote key injection failures at the step of contacting the server.
        /// </summary>
        RETURN_CODE_RKI_FAIL_NO_DEVICE_SERIAL_NUMBER = 0x1c01, // 7169
RETURN_CODE_RKI_FAIL_NO_DEVICE_FIRMWARE_VERSION = 0x1c02,    // 7170
RETURN_CODE_RKI_FAIL_AUTHENTICATE_RKI_WITH_SERVER = 0x1c03,  // 7171
RETURN_CODE_RKI_FAIL_INITIATE_RKI_WITH_SERVER = 0x1c04,      // 7172
RETURN_CODE_RKI_FAIL_REQUEST_KEY_PAIR = 0x1c05,              // 7173
        /// <summary>
        /// This member sits out of numeric order, between the 0x1c00 group and the 0xc00 group.
        /// </summary>
        RETURN_CODE_APPLE_PAY_VAS = 0xc57, // 3159
        /// <summary>
        /// 0xc00 codes come from the P1 device protocol. The low byte is the device status, for
        /// example 0xc06 is a CRC error.
        /// </summary>
        RETURN_CODE_P1_INCORRECT_FRAME_TAG = 0xc01,             /*!< 3073 - incorrect frame tag*/
        RETURN_CODE_P1_INCORRECT_FRAME_TYPE = 0xc02,            /*!< 3074 - incorrect frame type*/
        RETURN_CODE_P1_UNKNOWN_FRAME_TYPE = 0xc03,              /*!< 3075 - unknown frame type*/
        RETURN_CODE_P1_UNKNOWN_COMMAND = 0xc04,                 /*!< 3076 - unknown command*/
        RETURN_CODE_P1_UNKNOWN_SUB_COMMAND = 0xc05,             /*!< 3077 - unknown sub command*/
        RETURN_CODE_P1_CRC_ERROR = 0xc06,                       /*!< 3078 - crc error*/
        RETURN_CODE_P1_FAILED = 0xc07,                          /*!< 3079 - failed*/
        RETURN_CODE_P1_TIMEOUT = 0xc08,                         /*!< 3080 - timeout*/
        RETURN_CODE_P1_INCORRECT_PARAMETER = 0xc0a,             /*!< 3082 - incorrect parameter*/
        RETURN_CODE_P1_COMMAND_NOT_SUPPORTED = 0xc0b,           /*!< 3083 - command not supported*/
        RETURN_CODE_P1_SUB_COMMAND_NOT_SUPPORTED = 0xc0c,       /*!< 3084 - sub command not supported*/
        RETURN_CODE_P1_STATUS_ABORT_COMMAND = 0xc0d,            /*!< 3085 - command is aborted, such as swipe and tap card*/
        RETURN_CODE_P1_COMMAND_NOT_ALLOWED = 0xc0f,             /*!< 3087 - command is not allowed in present mode such as swipe card to get track data in credit mode*/
        /// <summary>
        /// 0xd00 codes come from the P2 device protocol, and as in the P1 block the low byte
        /// carries the status. The low bytes differ between the two blocks, so P1 0xc04 and P2
        /// 0xd02 both mean unknown command.
        /// </summary>
        RETURN_CODE_P2_ = 0xd01,                   /*!< 3329 - attempts preceding successful attempt*/
        RETURN_CODE_P2_UNKNOWN_COMMAND = 0xd02,                 /*!< 3330 - unknown command*/
        RETURN_CODE_P2_UNKNOWN_SUB_COMMAND = 0xd03,             /*!< 3331 - unknown sub command*/
        RETURN_CODE_P2_CRC_ERROR = 0xd04,                       /*!< 3332 - crc error*/
        RETURN_CODE_P2_INCORRECT_PARAMETER = 0xd05,             /*!< 3333 - incorrect parameter*/
        RETURN_CODE_P2_PARAMETER_NOT_SUPPORTED = 0xd06,         /*!< 3334 - parameter not supported*/
        RETURN_CODE_P2_MAL_FORMATTED_DATA = 0xd07,              /*!< 3335 - mal formatted data*/
        RETURN_CODE_P2_TIMEOUT = 0xd08,                         /*!< 3336 - timeout, the command is automatically canceled when the EMV session times out.*/
        RETURN_CODE_P2_FAILED = 0xd0a,                          /*!< 3338 - failed*/
        RETURN_CODE_P2_COMMAND_NOT_ALLOWED = 0xd0b,             /*!< 3339 - command not allowed in present mode*/
        RETURN_CODE_P2_SUB_COMMAND_NOT_ALLOWED = 0xd0c,         /*!< 3340 - sub command not allowed in present mode*/
        RETURN_CODE_P2_BUFFER_OVERFLOW = 0xd0d,                 /*!< 3341 - buffer overflow*/
        RETURN_CODE_P2_USER_INTERFACE_EVENT = 0xd0e,            /*!< 3342 - user interface event*/
        RETURN_CODE_P2_COMM_TYPE_NOT_SUPPORTED = 0xd11,         /*!< 3345 - communication type not supported*/
        RETURN_CODE_P2_SECURE_INTERFACE_NOT_FUNCTIONAL = 0xd12, /*!< 3346 - secure interface not functional*/
        RETURN_CODE_P2_DATA_FIELD_NOT_MOD_8 = 0xd13,            /*!< 3347 - data field not modulo 8*/
        RETURN_CODE_P2_PADDING_UNEXPECTED = 0xd14,              /*!< 3348 - padding unexpected*/
        RETURN_CODE_P2_KEY_TYPE_INVALID = 0xd15,                /*!< 3349 - key type invalid*/
        RETURN_CODE_P2_COULD_NOT_RETRIEVE_KEY = 0xd16,          /*!< 3350 - could not retrieve key*/
        RETURN_CODE_P2_HASH_CODE_ERROR = 0xd17,                 /*!< 3351 - hash code error*/
        RETURN_CODE_P2_COUND_NOT_STORE_KEY = 0xd18,             /*!< 3352 - could not store key*/
        RETURN_CODE_P2_FRAME_TOO_LARGE = 0xd19,                 /*!< 3353 - frame too large*/
        RETURN_CODE_P2_RESEND_INITSECURECOMM_COMMAND = 0xd1a,   /*!< 3354 - re-send InitSecureComm command*/
        RETURN_CODE_P2_EEPROM_NOT_INITIALIZED = 0xd1b,          /*!< 3355 - eeprom not initialized*/
        RETURN_CODE_P2_APDU_ENCODING_ERROR = 0xd1c,
        RETURN_CODE_P2_SAM_COMM_ERROR = 0xd20,                  /*!< 3360 - SAM communications error*/
        RETURN_CODE_P2_SEQUENCE_COUNTER_ERROR = 0xd21,          /*!< 3361 - sequence counter error*/
        RETURN_CODE_P2_IMPROPER_BITMAP = 0xd22,                 /*!< 3362 - improper bit-map*/
        RETURN_CODE_P2_REQUEST_ONLINE_AUTHORIZATION = 0xd23,    /*!< 3363 - request online authorization*/
        RETURN_CODE_P2_RAW_DATA_READ_SUCCESSFUL = 0xd24,        /*!< 3364 - raw data read successful*/
        RETURN_CODE_P2_MESSAGE_INDEX_NOT_AVAILABLE = 0xd25,     /*!< 3365 - Message Index is Not available for RevRF PIN Pad LCD Write, FW 4.3.00C1 and onwards.*/
        RETURN_CODE_P2_VERSION_INFORMATION_MISMATCH = 0xd26,    /*!< 3366 - Version Information used in SET Get LCD Message command doesnt match with the language file present in the Reader, FW 4.3.00C1 and Onwards.*/
        RETURN_CODE_P2_INCORRECT_MESSAGE_INDEX = 0xd27,         /*!< 3367 - Message index specified in the Get LCD Command is incorrect for RevRF PIN Pad LCD Read, FW 4.4.00B3 and Onwards.*/
        RETURN_CODE_P2_NEXT_MESSAGE_NOT_RECEIVED = 0xd28,       /*!< 3368 - Request to Get Next Message received without requesting the first message in the sequence RevRF PIN Pad LCD Read, FW 4.4.00B3 and Onwards.*/
        RETURN_CODE_P2_ILM_LANGUAGE_NOT_AVAILABLE = 0xd29,      /*!< 3369 - ILM Language is not available in the Reader*/
        RETURN_CODE_P2_OTHER_LANGUAGE_NOT_SUPPORTED = 0xd2a,    /*!< 3370 - Display Language specified in the TLV is not supported throughout SRED flow, currently supports only English*/
        /// <summary>
        /// 0xd41 to 0xd4f are key manager and SAM errors in the same P2 range.
        /// </summary>
        RETURN_CODE_UNKNOWN_ERROR_FROM_SAM = 0xd41,             /*!< 3393 - general SAM unknown error*/
        RETURN_CODE_INVALID_DATA_DETECTED_BY_SAM = 0xd42,       /*!< 3394 - general SAM invalid data detected*/
        RETURN_CODE_INCOMPLETE_DATA_DETECTED_BY_SAM = 0xd43,    /*!< 3395 - general SAM incomplete data detected*/
        RETURN_CODE_RESERVED = 0xd44,                           /*!< 3396 - general SAM general error when updating transaction data*/
        RETURN_CODE_INVALID_KEY_HASH_ALGORITHM = 0xd45,         /*!< 3397 - invalid key hash algorithm*/
        RETURN_CODE_INVALID_KEY_ENCRYPTION_ALRORITHM = 0xd46,   /*!< 3398 - invalid key encryption algorithm*/
        RETURN_CODE_INVALID_MODULUS_LENGTH = 0xd47,             /*!< 3399 - invalid modulus length*/
        RETURN_CODE_INVALID_EXPONENT = 0xd48,                   /*!< 3400 - invalid exponent*/
        RETURN_CODE_KEY_ALREADY_EXISTS = 0xd49,                 /*!< 3401 - key already exists*/
        RETURN_CODE_NO_SPACE_FOR_NEW_RID = 0xd4a,               /*!< 3402 - no space for new RID*/
        RETURN_CODE_KEY_NOT_FOUND = 0xd4b,                      /*!< 3403 - key not found*/
        RETURN_CODE_CRYPTO_NOT_RESPONDING = 0xd4c,              /*!< 3404 - CRYPTO not responding*/
        RETURN_CODE_CRYPTO_COMMUNICATION_ERROR = 0xd4d,         /*!< 3405 - CRYPTO communication error*/
        RETURN_CODE_P2_KEY_MANAGER_ERROR_4E = 0xd4e,
        RETURN_CODE_ALL_KEY_SLOTS_FULL = 0xd4f,                 /*!< 3407 - all key slots full*/
        RETURN_CODE_P2_AUTO_SWITCH_OK = 0xd50,
        RETURN_CODE_P2_AUTO_SWITCH_FAILED = 0xd51,
        RETURN_CODE_P2_DATA_DOES_NOT_EXIST = 0xd60,             /*!< 3424 - requested data does not exist*/
        RETURN_CODE_P2_DATA_FULL = 0xd61,                       /*!< 3425 - requested data full*/
        RETURN_CODE_P2_WRITE_FLASH_ERROR = 0xd62,               /*!< 3426 - write flash error*/
        /// <summary>
        /// Not a failure. The operation goes on once the next command is sent.
        /// </summary>
        RETURN_CODE_P2_OK_AND_HAVE_NEXT_COMMAND = 0xd63,        /*!< 3427 - OK and have next command, operation will proceed after next command*/
        RETURN_CODE_P2_ACCOUNT_DUKPT_KWY_NOT_EXIST = 0xd90,     /*!< 3472 - No base derivation Key exists*/
        RETURN_CODE_P2_ACCOUNT_DUKPT_KEY_KSN_EXHAUSTED = 0xd91, /*!< 3473 - DUKPT Key serial number register exhausted for this account*/
        /// <summary>
        /// 0x90xx codes come from a further status group. They are listed out of numeric order:
        /// 0x9949 and 0x9950 appear before 0x904a.
        /// </summary>
        RETURN_CODE_UNKNOWN_COMMAND = 0x9031,                   /*!< 36913 – Unknown command received by A9*/
        RETURN_CODE_WRONG_PARAMETER = 0x9032,                   /*!< 36914 - Wrong parameter in a recognized command*/
        RETURN_CODE_WAIT = 0x9038,                              /*!< 36920 - WAIT*/
        RETURN_CODE_BUSY = 0x9039,                              /*!< 36921 - BUSY*/
        RETURN_CODE_RETRIES_OVER_LIMIT = 0x903a,                /*!< 36922 - Retries over limit*/
        /// <summary>
        /// 0x8100 has the same value range as the 0x81xx RKI codes below. Here it stands alone as a
        /// timeout, and RKI_FAIL_NO_KEY_INJECTION_ESTABLISHED is 0x8101.
        /// </summary>
        RETURN_CODE_TIMEOUT = 0x8100,                           /*!< 33024 - Timeout*/
        RETURN_CODE_INVALID_MAN_SYSTEM_DATA = 0x9040,           /*!< 36928 - Invalid MANSYSTEM DATA -- new for v3.10.0*/
        RETURN_CODE_NOT_AUTHENTICATED = 0x9041,                 /*!< 36929 - Not authenticated*/
        RETURN_CODE_INVALID_MASTER_DUKPT_KEY = 0x9042,          /*!< 36930 - Invalid Master/DUKPT Key -- new for v3.10.0*/
        RETURN_CODE_INVALID_MAC_KEY = 0x9043,                   /*!< 36931 - Invalid MAC Key -- new for v3.10.0*/
        RETURN_CODE_RESERVED_FOR_FUTURE_USE = 0x9044,           /*!< 36932 - *Token from Host Missing or Wrong in MAC calculation */
        RETURN_CODE_RESERVED_FOR_FUTURE_USE_ = 0x9045,           /*!< 36933 - *RESERVED: KSN in Key Injection Request not Unique (TR-34) */
        RETURN_CODE_INVALID_DATA_DUKPT_KEY = 0x9046,            /*!< 36934 - Invalid DUKPT Data Key -- new for v3.10.0*/
        RETURN_CODE_INVALID_PIN_PARING_DUKPT_KEY = 0x9047,      /*!< 36935 - Invalid DUKPT PIN Key -- new for v3.10.0*/
        RETURN_CODE_INVALID_DATA_PAIRING_DUKPT_KEY = 0x9048,    /*!< 36936 - Invalid DUKPT Data Key -- new for v3.10.0*/
        RETURN_CODE_NO_NONCE_GENERATED = 0x9049,                /*!< 36937 - *No Random Number (NONCE) Generated -- new for v3.10.0*/
        RETURN_CODE_NO_GUID_AVAILABLE = 0x9949,                 /*!< 39241 - No GUID*/
        RETURN_CODE_NO_MAC_CALCULATION = 0x9950,                /*!< 39248 - No MAC*/
        RETURN_CODE_NOT_READY = 0x904a,                         /*!< 36938 - Not ready -- new for v3.10.0*/
        RETURN_CODE_MSR_DATA_FAILED = 0x904b,                   /*!< 36939 - MSR data failed -- new for v3.10.0*/
        RETURN_CODE_INVALID_CERTIFICATE = 0x9050,               /*!< 36944 - Invalid Certificate (TR34) -- new for v3.10.0*/
        RETURN_CODE_DUPLICATE_KEY_DETECTED = 0x9051,            /*!< 36945 - *duplicate key issue for tr-31 and TR-34*/
        RETURN_CODE_AT_CHECKS_FAILED = 0x9052,                  /*!< 36946 - activation code validation failed*/
        RETURN_CODE_TR34_CHECKS_FAILED = 0x9053,                /*!< 36947 - GenerateKek command failed*/
        RETURN_CODE_TR31_CHECKS_FAILED = 0x9054,                /*!< 36948 - Tr31 checks failed */
        RETURN_CODE_AMC_CHECKS_FAILED = 0x9055,                 /*!< 36949 - AMC checks failed */
        RETURN_CODE_FIRMWARE_DOWNLOAD_FAILED = 0x9056,          /*!< 36950 - FirmwareDownload command failed */
        RETURN_CODE_LOG_IS_FULL = 0x9060,                       /*!< 36960 - *the device log is full. -- new for v3.10.0*/
        RETURN_CODE_REMOVAL_SENSOR_UNENGAGED = 0x9061,          /*!< 36961 - *Removal sensor unengaged*/
        RETURN_CODE_HARDWARE_PROBLEM = 0x9062,                  /*!< 36962 - *Hardware problem*/
        RETURN_CODE_ICC_COMMUNICATION_TIMEOUT = 0x9070,         /*!< 36976 - ICC communication timeout occurred -- new for v3.10.0*/
        RETURN_CODE_IFF_DATA_ERROR = 0x9071,                    /*!< 36977*/
        RETURN_CODE_SMART_CARD_NOT_POWERED_UP = 0x9072,         /*!< 36978*/
        /// <summary>
        /// 0xf2xx codes are EMV configuration errors, covering the AID, terminal, CA key and CRL
        /// lists.
        /// </summary>
        RETURN_CODE_NO_AID = 0xf200,                            /*!< 61952 - No AID*/
        RETURN_CODE_NO_TERMINAL_DATA = 0xf201,                  /*!< 61953 - No Terminal data*/
        RETURN_CODE_WRONG_TLV_FORMAT = 0xf202,                  /*!< 61954 - Wrong TLV format*/
        RETURN_CODE_AID_LIST_FULL = 0xf203,                     /*!< 61955 - AID list full*/
        RETURN_CODE_NO_CA_KEY = 0xf204,                         /*!< 61956 - No CA public key*/
        RETURN_CODE_NO_CA_KEY_RID = 0xf205,                     /*!< 61957 - Use RID to get CA public key, but no RID in key list*/
        RETURN_CODE_NO_CA_KEY_INDEX = 0xf206,                   /*!< 61958 - Use RID + Index to get CA public key, but have not RID+Index in key list*/
        RETURN_CODE_CA_KEY_LIST_FULL = 0xf207,                  /*!< 61959 - key list is full*/
        RETURN_CODE_CA_KEY_HASH_ERROR = 0xf208,                 /*!< 61960 - CA key hash error*/
        RETURN_CODE_COMMAND_FORMAT_ERROR = 0xf209,              /*!< 61961 - Command format error, CLA Should be 0xe0*/
        RETURN_CODE_UNEXPECTED_COMMAND = 0xf20a,                /*!< 61962 - Unexpsected apdu command*/
        RETURN_CODE_NO_CRL = 0xf20b,                            /*!< 61963 - There is no CRL list*/
        RETURN_CODE_CRL_LIST_FULL = 0xf20c,                     /*!< 61964 - CRL list is full*/
        RETURN_CODE_MISSING_REQUIRED_PARAMETERS = 0xf20d,       /*!< 61965 - Missing Required EMV Command Parameters */
        RETURN_CODE_CA_INCORRECT_HASH_ALGORITHM = 0xf20e,       /*!< 61966 - CA key Incorrect Hash Algorithm*/
        /// <summary>
        /// 0xE00 codes report the outcome of host authorization.
        /// </summary>
        RETURN_CODE_EMV_AUTHORIZATION_ACCEPTED = 0xE00,         /*!< 3584 - Authorization accepted*/
        RETURN_CODE_EMV_AUTHORIZATION_UNABLE_TO_GO_ONLINE = 0xE01, /*!< 3585 - Authorization unable to go online*/
        RETURN_CODE_EMV_AUTHORIZATION_TECHNICAL_ISSUE = 0xE02,  /*!< 3586 - Authorization technical issue*/
        RETURN_CODE_EMV_AUTHORIZATION_DECLINED = 0xE03,         /*!< 3587 - Authorization declined*/
        RETURN_CODE_EMV_AUTHORIZATION_ISSUER_REFERRAL = 0xE04,  /*!< 3588 - Authorization issuer referral*/
        /// <summary>
        /// 0xf00 to 0xf25 are EMV transaction outcomes. APPROVED is 0xf00 and is nonzero, so
        /// checking for DO_SUCCESS alone misses an approval.
        /// </summary>
        RETURN_CODE_EMV_APPROVED = 0xf00,                       //F00=3840
        RETURN_CODE_EMV_DECLINED = 0xf01,                       //F01=3841
        RETURN_CODE_EMV_GO_ONLINE = 0xf02,                      //F02=3842
        RETURN_CODE_EMV_FAILED = 0xf03,                         //F03=3843
        RETURN_CODE_EMV_SYSTEM_ERROR = 0xf05,                   //F05=3845
        RETURN_CODE_EMV_NOT_ACCEPTED = 0xf07,                   //F07=3847
        RETURN_CODE_EMV_FALLBACK = 0xf0a,                       //F0a=3850
        RETURN_CODE_EMV_CANCEL = 0xf0c,                         //f0c=3852
        RETURN_CODE_EMV_TIMEOUT = 0xf0d,                        //f0d=3853
        RETURN_CODE_EMV_OTHER_ERROR = 0xf0f,                    //F0f=3855
        RETURN_CODE_EMV_OFFLINE_APPROVED = 0xf10,               //f10=3856
        RETURN_CODE_EMV_OFFLINE_DECLINED = 0xf11,               //f11=3857
        RETURN_CODE_EMV_NEW_SELECTION = 0xf21,                  /*!< f21=3873*/
        RETURN_CODE_EMV_NO_AVAILABLE_APPS = 0xf22,              /*!< f22=3874*/
        RETURN_CODE_EMV_NO_TERMINAL_FILE = 0xf23,               /*!< f23=3875*/
        RETURN_CODE_EMV_NO_CAPK_FILE = 0xf24,                   /*!< f24=3876*/
        RETURN_CODE_EMV_NO_CRL_ENTRY = 0xf25,                   /*!< f25=3877*/
        /// <summary>
        /// 0xffe is not an error. It signals that a call in nonblocking mode returned at once.
        /// </summary>
        RETURN_CODE_BLOCKING_DISABLED = 0xffe,                  /*!< disable blocking returns immediately*/
        /// <summary>
        /// The 0xbbe0 block holds CM100 reader codes. The 0xbbe0 value itself means no error, even
        /// though it is nonzero.
        /// </summary>
        RETURN_CODE_CM100_WITHOUT_ERROR = 0xbbe0,               /*!< bbe0 - 48096 correct (CM100_WITHOUT_ERROR)*/
        RETURN_CODE_CM100_PARAMETER = 0xbbe1,                   /*!< bbe1 - 48097 invalid parameter value (CM100_PARAMETER)*/
        RETURN_CODE_CM100_LOWOUTBUFFER = 0xbbe2,                 /*!< bbe2 - 48098 the buffer for receiving data is too small (CM100_LOWOUTBUFFER)*/
        RETURN_CODE_CM100_CARD_NOT_FOUND = 0xbbe3,             /*!< bbe3 - 48099 the card does not exist (CM100_CARD_NOT_FOUND)*/
        RETURN_CODE_CM100_COLLISION_CARD_EXIST = 0xbbe4,        /*!< bbe4 - 48100 more than one PICC in the field (CM100_COLLISION_CARD_EXIST)*/
        RETURN_CODE_CM100_TOO_MANY_CARDS_EXIST = 0xbbe5,        /*!< bbe5 - 48101 device supports up to two cards (CM100_TOO_MANY_CARDS_EXIST)*/
        RETURN_CODE_CM100_SAVED_DATA_NOT_EXIST = 0xbbe6,        /*!< bbe6 - 48102 no information stored in non-volatile memory (CM100_SAVED_DATA_NOT_EXIST)*/
        RETURN_CODE_CM100_NO_DATA_AVAILABLE = 0xbbe8,           /*!< bbe8 - 48104 no data (CM100_NO_DATA_AVAILABLE)*/
        RETURN_CODE_CM100_INVALID_CID_RETURNED = 0xbbe9,        /*!< bbe9 - 48105 invalid CID number (CM100_INVALID_CID_RETURNED)*/
        RETURN_CODE_CM100_INVALID_CARD_EXIST = 0xbbea,          /*!< bbea - 48106 wrong magnetic card (CM100_INVALID_CARD_EXIST)*/
        RETURN_CODE_CM100_COMMAND_UNSUPPORTED = 0xbbec,         /*!< bbec - 48108 unsupported command (CM100_COMMAND_UNSUPPORTED)*/
        RETURN_CODE_CM100_COMMAND_PROCESS = 0xbbed,             /*!< bbed - 48109 command processing error (CM100_COMMAND_PROCESS)*/
        RETURN_CODE_CM100_INVALID_COMMAND = 0xbbee,             /*!< bbee - 48110 wrong command (CM100_INVALID_COMMAND)*/
        /// <summary>
        /// 0x80xx to 0x83xx are remote key injection failures. The middle byte gives the protocol
        /// step, for example 0x8206 is step 2.
        /// </summary>
        RETURN_CODE_RKI_FAIL_CANNOT_INITIALIZE = 0x8001,                  /*!< 32769 - Key Injection Not Initialized*/
        RETURN_CODE_RKI_FAIL_NO_KEY_INJECTION_ESTABLISHED = 0x8101,       /*!< 33025 -No Key Injection Session Established*/
        RETURN_CODE_RKI_FAIL_TO_ENCRYPT_CHALLENGE = 0x8102,               /*!< 33026 -Failed to Encrypt Challenge, Cryto Error?*/
        RETURN_CODE_RKI_FAIL_CHALLENGE_LENGTH_INCORRECT = 0x8103,         /*!< 33027 -Incorrect Length for Opening Challenge in Step 1 (<>16 bytes*/
        RETURN_CODE_RKI_FAIL_INCORRECT_CHALLENGE_DATA_STEP_1 = 0x8104,    /*!< 33028 -Opening Challenge Data Doesnt Match, Step 1*/
        RETURN_CODE_RKI_FAIL_RESPONSE_LENGTH_INCORRECT = 0x8105,          /*!< 33029 -RKI Response to Firmware is an error code (only 2 bytes received)*/
        RETURN_CODE_RKI_FAIL_FIRMWARE_NAK_STEP_1 = 0x8106,                /*!< 33030 -RKI Response to Firmware is an error code (only 2 bytes received),*/
        RETURN_CODE_RKI_FAIL_CUSTOMER_ID_NOT_FOUND = 0x8201,              /*!< 33281 -Customer ID Not Found (For this device configuration)*/
        RETURN_CODE_RKI_FAIL_KEY_SLOT_DOES_NOT_EXISTD = 0x8202,           /*!< 33282 -Key Slot Does Not Exist (No place to store the data)*/
        RETURN_CODE_RKI_FAIL_NO_FUTURE_KEY = 0x8203,                      /*!< 33283 -No Future Key Exists for Device Serial Number*/
        RETURN_CODE_RKI_FAIL_NO_TR31_DATA_BLOCK = 0x8204,                 /*!< 33284 -No TR-31 Data Block Available During Challenge for New Key*/
        RETURN_CODE_RKI_FAIL_TR31_BLOCK_LENGTH_INCORRECT = 0x8205,        /*!< 33285 -TR-31 Data Block Length Incorrect When Obtaining New Key*/
        RETURN_CODE_RKI_FAIL_INCORRECT_CHALLENGE_DATA_STEP_2 = 0x8206,    /*!< 33286 -Returned Challenge Data Incorrect, Step 2*/
        RETURN_CODE_RKI_FAIL_FIRMWARE_NAK_STEP_2 = 0x8207,                /*!< 33287 -Firmware Responded to Step 2 Response with NAK*/
        RETURN_CODE_RKI_FAIL_NO_KEY_INJECTION_RECORD_FOUND = 0x8301,      /*!< 33537 -No Key Injection Object Found on Device in Database to Update*/
        RETURN_CODE_RKI_FAIL_REMOTE_KEY_INJECTION_FAILED = 0x8302,        /*!< 33538 -Device Failed to Verify Key for Next Time Key Injection*/
        RETURN_CODE_RKI_FAIL_INCORRECT_RESPONSE_FORM = 0x8303,            /*!< 33539 -Result Received is Not Expected (Not Three Bytes)*/
        RETURN_CODE_RKI_FAIL_FIRMWARE_NAK_STEP_3 = 0x8304,                /*!< 33540 -Firmware Return NAK in Step 3 of RKI Protocol*/
        /// <summary>
        /// 0xfff lies next to BLOCKING_DISABLED (0xffe) but is a separate code.
        /// </summary>
        RETURN_CODE_COMMAND_UNAVAILABLE = 0xfff,
    }
}
