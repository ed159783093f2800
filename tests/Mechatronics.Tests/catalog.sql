-- Catalog database: the category table of the relay (CR); the category of a component is found from its block name
-- among the category tables.
CREATE TABLE CR (CATALOG TEXT);
