-- STAND-IN: not a device database. A clock device (ESSL) keeps its logs in its own
-- Access file, which cannot be had here. Loaded into a MariaDB database, this file makes
-- that database stand in for the device's file: a view MSysObjects (name, type), like
-- Access's system table, over the database's own tables (1: table, 5: query/view), so that
-- CollectMDBRawData's query on MSysObjects finds the monthly log tables. The log tables
-- themselves are whatever the database holds.
CREATE OR REPLACE VIEW MSysObjects AS
SELECT table_name AS name, CASE table_type WHEN 'VIEW' THEN 5 ELSE 1 END AS type
FROM information_schema.tables
WHERE table_schema = DATABASE();
