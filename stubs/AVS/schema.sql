-- AVS stand-in (stubs/AVS): the tables of the AVS system's Oracle database that the SQL of
-- 014 Modules/ERP/AVS reads, each with the columns it uses. Numbers are NUMBER (numeric), dates
-- DATE (timestamp, with time), texts VARCHAR2 (varchar).
CREATE TABLE AVS_R_MANDT (CSD_MANDT_ID numeric PRIMARY KEY, CSD_APL_ID numeric, AVS_R_MANDT_KZ_BN varchar(20),
    AVS_R_MANDT_BEZ_1_R varchar(60), AVS_R_MANDT_ANS_1_R varchar(60), AVS_R_MANDT_ANS_2_R varchar(60), AVS_PLZ_ID_R numeric);
CREATE TABLE AVS_PLZ (CSD_MANDT_ID numeric, AVS_PLZ_ID numeric, AVS_PLZ_ALIAS varchar(10), AVS_PLZ_TEXT varchar(60));
CREATE TABLE CSD_R_APL_V (CSD_APL_ID numeric, CSD_R_APL_V_NR varchar(20), CSD_R_APL_V_NR_EXT varchar(20), CSD_R_APL_V_DA timestamp);
CREATE TABLE CSD_INI_E (CSD_APL_ID numeric, CSD_INI_S_ID numeric, CSD_INI_E_ID numeric, CSD_INI_E_ALIAS varchar(30));
CREATE TABLE CSD_R_INI_E_M (CSD_MANDT_ID numeric, CSD_APL_ID numeric, CSD_INI_S_ID numeric, CSD_INI_E_ID numeric,
    CSD_R_INI_E_M_VAL varchar(100));
CREATE TABLE AVS_LFR (CSD_MANDT_ID numeric, AVS_LFR_ID numeric, AVS_LFR_NR_IDF_A varchar(10), AVS_LFR_K_GH varchar(10),
    AVS_ADR_BEZ_1 varchar(60), AVS_LFR_FLAG_DG numeric, AVS_LFR_IB_GHK varchar(10), AVS_LFR_IB_USR varchar(30), AVS_LFR_IB_PW varchar(30));
CREATE TABLE AVS_ST (CSD_MANDT_ID numeric, AVS_ST_ID numeric, AVS_ST_PR numeric);
CREATE TABLE AVS_PROD (CSD_MANDT_ID numeric, AVS_PROD_ID numeric, AVS_PROD_ALIAS varchar(20), AVS_PROD_TEXT varchar(60),
    AVS_PROD_FLAG_A numeric, AVS_PROD_FLAG_TABLE numeric, AVS_PROD_TABLE_ID numeric, AVS_PROD_MENGE_LS numeric, AVS_ST_ID numeric);
-- orders (Bestellungen) and their positions; FLAG_RS 1 marks a return
CREATE TABLE AVS_BSA_K (CSD_MANDT_ID numeric, AVS_BSA_K_ID numeric, AVS_LFR_ID numeric, AVS_BSA_K_FLAG_STATUS numeric,
    AVS_BSA_K_FLAG_RS numeric, AVS_BSA_K_DATUM_B timestamp, AVS_BSA_K_DATUM_S timestamp, AVS_BSA_K_DATUM_L timestamp,
    AVS_BSA_K_WERT_P numeric, UPDATEDATE timestamp);
CREATE TABLE AVS_BSA_P (CSD_MANDT_ID numeric, AVS_BSA_K_ID numeric, AVS_BSA_P_ID numeric, AVS_PROD_ID numeric,
    AVS_BSA_P_MENGE_B numeric, AVS_BSA_P_MENGE_L numeric, AVS_BSA_P_MENGE_L_R numeric, AVS_BSA_P_BETR_AEP_B_E numeric,
    AVS_BSA_P_BETR_AEP_L_E numeric, AVS_BSA_P_FLAG_A numeric, AVS_BSA_P_GS1_CODE varchar(100));
-- special orders: status 4 backorder, 5 immediate order
CREATE TABLE AVS_SA_P (CSD_MANDT_ID numeric, AVS_SA_P_ID numeric, AVS_PROD_ID numeric, AVS_LFR_ID numeric,
    AVS_SA_P_FLAG_STATUS numeric, AVS_SA_P_FLAG_A numeric, AVS_SA_P_DATUM timestamp, AVS_SA_P_DATUM_B timestamp,
    AVS_SA_P_MENGE_B numeric, AVS_SA_P_BETR_AEP_B_E numeric, UPDATEDATE timestamp);
-- sales documents (Belege) and their positions
CREATE TABLE AVS_BEL_K (CSD_MANDT_ID numeric, AVS_BEL_K_ID numeric, AVS_BEL_K_DATUM timestamp, AVS_BEL_K_KD varchar(200),
    AVS_KND_ID numeric, AVS_KND_ALIAS varchar(60));
CREATE TABLE AVS_BEL_P (CSD_MANDT_ID numeric, AVS_BEL_K_ID numeric, AVS_PROD_ID numeric, AVS_PROD_ALIAS varchar(20),
    AVS_BEL_P_FLAG_A numeric, AVS_SA_P_MENGE_B numeric, AVS_BEL_P_TX_A varchar(200), AVS_BEL_P_GS1_CODE varchar(100));
CREATE TABLE AVS_KND (CSD_MANDT_ID numeric, AVS_KND_ID numeric);
-- article master: packaged articles and the Arzneitaxe, with their lookup tables
CREATE TABLE AVS_ART (CSD_MANDT_ID numeric, AVS_ART_ID numeric, AVS_ART_PHZNR varchar(20), AVS_ART_FLAG_A numeric,
    AVS_PG_A_ID numeric, AVS_ME_PG_A_ID numeric, AVS_RZ_A_ID numeric, AVS_KAZ_A_ID numeric, AVS_LO_A_ID_L numeric, AVS_LO_A_ID_V numeric);
CREATE TABLE AVS_PG_A (CSD_MANDT_ID numeric, AVS_PG_A_ID numeric, AVS_PG_A_ALIAS varchar(20));
CREATE TABLE AVS_ME_PG_A (CSD_MANDT_ID numeric, AVS_ME_PG_A_ID numeric, AVS_ME_PG_A_ALIAS varchar(20));
CREATE TABLE AVS_RZ_A (CSD_MANDT_ID numeric, AVS_RZ_A_ID numeric, AVS_RZ_A_ALIAS varchar(10), AVS_RZ_A_FLAG_RP numeric);
CREATE TABLE AVS_KAZ_A (CSD_MANDT_ID numeric, AVS_KAZ_A_ID numeric, AVS_KAZ_A_ALIAS varchar(10));
CREATE TABLE AVS_LO_A (CSD_MANDT_ID numeric, AVS_LO_A_ID numeric, AVS_LO_A_ALIAS varchar(30));
CREATE TABLE AVS_AT (CSD_MANDT_ID numeric, AVS_AT_ID numeric, AVS_AT_PHZNR varchar(20), AVS_AT_FLAG_A numeric,
    AVS_AT_FLAG_HV numeric, AVS_AT_MENGE_AEP varchar(20), AVS_ME_T_ID_AEP numeric, AVS_RPB_T_ID numeric, AVS_SGK_T_ID numeric);
CREATE TABLE AVS_ME_T (CSD_MANDT_ID numeric, AVS_ME_T_ID numeric, AVS_ME_T_ALIAS varchar(20));
CREATE TABLE AVS_RPB_T (CSD_MANDT_ID numeric, AVS_RPB_T_ID numeric, AVS_RPB_T_ALIAS varchar(10));
CREATE TABLE AVS_SGK_T (CSD_MANDT_ID numeric, AVS_SGK_T_ID numeric, AVS_SGK_T_ALIAS varchar(10));
-- monthly sales per product; PERI_B is the period YYYYMM, EA 'A' the sales (Ausgang)
CREATE TABLE AVS_R_WAJO_SUM (CSD_MANDT_ID numeric, AVS_PROD_ID numeric, AVS_R_WAJO_SUM_EA varchar(1),
    AVS_R_WAJO_SUM_PERI_B varchar(6), AVS_R_WAJO_SUM_MENGE numeric);
