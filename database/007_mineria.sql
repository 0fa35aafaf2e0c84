-- 007 MineRia: the encoder service. It has no login, so Login.ClientId stays 0 and the bridge reads
-- client 0's system password before it talks to a key: the service's own row.

INSERT IGNORE INTO systempasswords (clientId, systemPassword)
VALUES (0, UNHEX('4D696E65526961205379734B65793037'));
