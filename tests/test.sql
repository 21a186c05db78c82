CREATE TABLE reading (device INTEGER, value REAL, note TEXT, stamp DATETIME);
INSERT INTO reading VALUES (1, 1.5, 'a', '2026-12-01 08:00:00'), (2, 2.5, 'b', '2026-12-01 09:30:00'),
    (3, 3.5, 'c', '2026-12-02 10:15:30');
