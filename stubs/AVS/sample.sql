-- AVS stand-in (stubs/AVS): sample rows made for the stand-in, one pharmacy (mandant 1). Dates
-- count back from the day of loading, so the jobs' date windows find them on any day.
INSERT INTO AVS_PLZ VALUES (1, 1, '1010', 'Wien');
INSERT INTO AVS_R_MANDT VALUES (1, 1, '4711', 'Stadt-Apotheke Musterstadt', 'Hauptplatz', '5', 1);
INSERT INTO CSD_R_APL_V VALUES (1, '5.2', '1.7', current_date - 400), (1, '5.3', '0.2.11', current_date - 30);
INSERT INTO CSD_INI_E VALUES (1, 1, 10, 'IDF'), (1, 1, 11, 'BGA');
INSERT INTO CSD_R_INI_E_M VALUES (1, 1, 1, 10, '1234567'), (1, 1, 1, 11, 'x');

-- suppliers: a wholesaler with its ordering login (GH 'HER') and a direct supplier without IDF
INSERT INTO AVS_LFR VALUES
    (1, 1, '2000001', 'HER', 'Pharma Großhandel', 1, 'HER', 'APO4711_APPUSER', 'geheim'),
    (1, 2, NULL, 'DIR', 'Direkt Pharma', 0, NULL, NULL, NULL);
INSERT INTO AVS_ST VALUES (1, 1, 10), (1, 2, 20);

-- products: packaged articles (FLAG_TABLE 1) and one Arzneitaxe article (FLAG_TABLE 2)
INSERT INTO AVS_PROD VALUES
    (1, 1, '1234567', 'Aspirin 500 mg Tabletten', 1, 1, 1, 12, 1),
    (1, 2, '2345678', 'Voltaren Emulgel 100 g', 1, 1, 2, 3, 2),
    (1, 3, '0345678', 'Tierarznei Tabletten', 1, 1, 3, 0, 1),
    (1, 4, '4567890', 'Acidum boricum', 1, 2, 1, 250, 1);
INSERT INTO AVS_PG_A VALUES (1, 1, '20 '), (1, 2, '100 '), (1, 3, '10');
INSERT INTO AVS_ME_PG_A VALUES (1, 1, 'ST'), (1, 2, 'G');
INSERT INTO AVS_RZ_A VALUES (1, 1, 'RP', 1), (1, 2, 'SG', 0);
INSERT INTO AVS_KAZ_A VALUES (1, 1, 'G'), (1, 2, 'V');
INSERT INTO AVS_LO_A VALUES (1, 1, 'Lager A1'), (1, 2, 'Sichtwahl');
INSERT INTO AVS_ART VALUES
    (1, 1, '1234567', 1, 1, 1, 1, 1, 1, 2),
    (1, 2, '2345678', 1, 2, 2, NULL, 1, 1, NULL),
    (1, 3, '0345678', 1, 3, 1, 2, 2, NULL, NULL);
INSERT INTO AVS_ME_T VALUES (1, 1, 'G');
INSERT INTO AVS_RPB_T VALUES (1, 1, 'NR');
INSERT INTO AVS_SGK_T VALUES (1, 1, 'S');
INSERT INTO AVS_AT VALUES (1, 1, '4567890', 1, 0, '100', 1, 1, NULL);

-- goods receipts: order 100 from the wholesaler (status 3), order 101 from the direct supplier
-- (status 31); positions with delivered quantity, natural discount and GS1 codes with batches
INSERT INTO AVS_BSA_K VALUES
    (1, 100, 1, 3, 0, current_date - 3, current_date - 3, current_date - 2 + time '09:30', 97.80, current_date - 2 + time '10:00'),
    (1, 101, 2, 31, 0, current_date - 4, current_date - 4, current_date - 1 + time '11:15', 45.00, current_date - 1 + time '11:20');
INSERT INTO AVS_BSA_P VALUES
    (1, 100, 1, 1, 10, 10, 2, 3.90, 3.90, 0, '0109012345678901;CH-A1;17270101'),
    (1, 100, 2, 2, 5, 5, NULL, 11.76, 11.76, 0, '0109023456789012;CH-B7;17270101'),
    (1, 101, 1, 3, 3, 3, 0, 15.00, 15.00, 0, NULL);
-- a return to the wholesaler (FLAG_RS 1), delivered yesterday
INSERT INTO AVS_BSA_K VALUES
    (1, 200, 1, 3, 1, current_date - 1, current_date - 1, current_date - 1 + time '14:00', 7.80, current_date - 1 + time '14:05');
INSERT INTO AVS_BSA_P VALUES (1, 200, 1, 1, 2, 2, NULL, 3.90, 3.90, 0, NULL);
-- orders sent but not delivered (status 2), for the promotions' order info
INSERT INTO AVS_BSA_K VALUES
    (1, 300, 1, 2, 0, current_date - 5, current_date - 5 + time '08:00', NULL, 39.00, current_date - 5);
INSERT INTO AVS_BSA_P VALUES (1, 300, 1, 1, 10, NULL, NULL, 3.90, NULL, 1, NULL);

-- backorders (status 4) at the wholesaler and an immediate order (status 5)
INSERT INTO AVS_SA_P VALUES
    (1, 500, 1, 1, 4, 0, current_date - 1 + time '08:00', current_date - 1 + time '08:00', 4, 3.90, current_date - 1 + time '08:05'),
    (1, 501, 2, 1, 4, 1, current_date - 1 + time '08:00', current_date - 1 + time '08:00', 1, 11.76, current_date - 1 + time '08:05'),
    (1, 502, 2, 1, 5, 0, current_date - 2 + time '16:00', current_date - 2 + time '16:00', 2, 11.76, current_date - 2 + time '16:00');

-- a sale with an open pickup for a customer
INSERT INTO AVS_KND VALUES (1, 7);
INSERT INTO AVS_BEL_K VALUES (1, 900, current_date - 1 + time '17:00', 'Maria Muster' || chr(13) || 'Tel. 0660 123', 7, 'MUSTER');
INSERT INTO AVS_BEL_P VALUES (1, 900, 2, '2345678', 1, 1, 'holt morgen ab', '0109023456789012;CH-B7;17270101');

-- monthly sales of the last two years
INSERT INTO AVS_R_WAJO_SUM
SELECT 1, p.id, 'A', to_char(date_trunc('month', current_date) - m * interval '1 month', 'YYYYMM'), -(p.id * 3 + m % 5)
FROM (VALUES (1), (2)) AS p(id), generate_series(0, 23) AS m;
