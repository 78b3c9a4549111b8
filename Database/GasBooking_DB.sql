-- GasBooking_DB: the tables the API reads and writes, with the columns it uses.

CREATE TABLE Login_Master (
    UserID NVARCHAR(50),
    UserName NVARCHAR(100),
    UserType NVARCHAR(10)
);

CREATE TABLE Customer_Master (
    UserID NVARCHAR(50),
    CustomerName NVARCHAR(100),
    CustomerCode NVARCHAR(50),
    CompanyName NVARCHAR(100),
    ContactNo NVARCHAR(20),
    Location NVARCHAR(50),
    CStatus NVARCHAR(10),
    Status BIT
);

CREATE TABLE Complaint_Master (
    SLNO INT IDENTITY(1,1) PRIMARY KEY,
    CustomerID NVARCHAR(50),
    TicketNo NVARCHAR(50),
    IssueType NVARCHAR(100),
    ShortNote NVARCHAR(200),
    Description NVARCHAR(MAX),
    RaisedBy NVARCHAR(50),
    RaisedDate DATETIME,
    Attachment1 NVARCHAR(100),
    Attachment2 NVARCHAR(100),
    Attachment3 NVARCHAR(100),
    Status NVARCHAR(10)
);

CREATE TABLE Status_Master (
    SLNO INT IDENTITY(1,1) PRIMARY KEY,
    StatusDesc NVARCHAR(50)
);

CREATE TABLE DeliveryStatus_Master (
    SLNO INT IDENTITY(1,1) PRIMARY KEY,
    StatusDesc NVARCHAR(50)
);

CREATE TABLE Comodity_Master (
    SLNO INT IDENTITY(1,1) PRIMARY KEY,
    Comodity NVARCHAR(100)
);

CREATE TABLE CylinderType_Master (
    SLNO INT IDENTITY(1,1) PRIMARY KEY,
    CylinderType NVARCHAR(100)
);

CREATE TABLE GasOrder_Master (
    OrderID NVARCHAR(20),
    CustomerID NVARCHAR(50),
    BookedBy NVARCHAR(50),
    ModeOfTransport NVARCHAR(50),
    EDD DATE,
    IsCustomerCylinder NVARCHAR(10),
    CustomerRemark NVARCHAR(500),
    ReturnQty INT,
    BookedDate DATETIME,
    Status NVARCHAR(10)
);

CREATE TABLE Order_Details (
    OrderID NVARCHAR(20),
    Comodity NVARCHAR(10),
    CylinderType NVARCHAR(10),
    Quantity INT,
    Source NVARCHAR(20),
    Status NVARCHAR(10),
    BatchNo NVARCHAR(50),
    SAPMaterialCode NVARCHAR(50),
    SAPPackMaterialCode NVARCHAR(50),
    SAPSONo NVARCHAR(50)
);

CREATE TABLE DeliveryLocation_Master (
    SLNO INT IDENTITY(1,1) PRIMARY KEY,
    FullAddress NVARCHAR(500)
);

CREATE TABLE LocationMapping_Master (
    Location NVARCHAR(50),
    UserID NVARCHAR(50)
);

CREATE TABLE DeliveryPlan_Master (
    OrderID NVARCHAR(20),
    LotNo NVARCHAR(20),
    Comodity NVARCHAR(10),
    CylnderType NVARCHAR(10),
    DeliverQty INT,
    GALTETRACylinderQty INT,
    CustomerCylinderQty INT,
    CustomerLocationID NVARCHAR(10),
    ExpDispatchDate DATE,
    DriverName NVARCHAR(50),
    VehicleNo NVARCHAR(20),
    Status NVARCHAR(10),
    DeliveryBy NVARCHAR(50),
    DeliveryDate DATETIME
);

CREATE TABLE Cylinder_Master (
    GALTETRACode NVARCHAR(50),
    Capacity NVARCHAR(50),
    Make NVARCHAR(100),
    MfgDate DATE,
    ServiceOfCylinder NVARCHAR(100),
    QRCode NVARCHAR(100),
    TagAssignBY NVARCHAR(50),
    TagAssignDate DATETIME,
    TransactionStatus NVARCHAR(20)
);

CREATE TABLE CylinderTransaction_Log (
    QRCode NVARCHAR(100),
    VehicleNo NVARCHAR(20),
    EntryBy NVARCHAR(50),
    EntryDate DATETIME,
    TrnStatus NVARCHAR(20),
    CustomerID NVARCHAR(50),
    CustomerLocation NVARCHAR(10),
    MailSendStatus NVARCHAR(10)
);

CREATE TABLE QRCodeTransaction_Log (
    QRCode NVARCHAR(MAX),
    VehcileNo NVARCHAR(20),
    UpdatedBy NVARCHAR(50),
    UpdatedDate DATETIME,
    Status NVARCHAR(20)
);

CREATE TABLE Vehicle_Master (
    VehicleNo NVARCHAR(20),
    DriverID NVARCHAR(50)
);

CREATE TABLE DeportUser_Mapping (
    UserID NVARCHAR(50),
    DeportID NVARCHAR(20)
);

CREATE TABLE DepotLocation_Master (
    DCode NVARCHAR(20),
    Location1 NVARCHAR(200),
    Location2 NVARCHAR(200),
    Location3 NVARCHAR(200),
    Location4 NVARCHAR(200)
);

-- Order status 1; delivery plan status 2 (ready, no vehicle yet), 3 (with a driver), 4 (delivered).
INSERT INTO Status_Master (StatusDesc) VALUES ('Booked');
INSERT INTO DeliveryStatus_Master (StatusDesc) VALUES ('Planned');
INSERT INTO DeliveryStatus_Master (StatusDesc) VALUES ('Ready for Dispatch');
INSERT INTO DeliveryStatus_Master (StatusDesc) VALUES ('Out for Delivery');
INSERT INTO DeliveryStatus_Master (StatusDesc) VALUES ('Delivered');
