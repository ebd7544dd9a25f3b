// The client's names for types that stand elsewhere under fuller names: the broker contracts of
// Inventory, its storage layout, and the signature records.
global using AuthContext = Inventory.ClientIdentity;
global using ClientEnvelope = Inventory.SessionTicket;
global using ClientRequest = Inventory.VaultRequest;
global using ClientResponse = Inventory.CommandReceipt;
global using ReportEntry = Inventory.QuarantineRecord;
global using ResponsePayload = Inventory.OperationOutcome;
global using Workspace = Inventory.StorageLayout;
global using Area = Inventory.ManifestArea;
global using HashSignature = ActivationClient.DetectionInfo;
global using PatternSignature = ActivationClient.SignatureInfo;
