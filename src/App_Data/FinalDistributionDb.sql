CREATE TABLE [dbo].[TblAccount] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AccountNo] bigint NULL,
    [AccountName] nvarchar(max) NULL,
    [Contact] nvarchar(max) NULL,
    [Address] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[TblExpense] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AccountNo] bigint NULL,
    [AccountName] nvarchar(max) NULL,
    [AccountHeadNo] bigint NULL,
    [AccountHeadName] nvarchar(max) NULL,
    [Details] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Debit] decimal(18,2) NULL,
    [Credit] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[TblExpenseReport] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AccountNo] bigint NULL,
    [AccountName] nvarchar(max) NULL,
    [AccountHeadNo] bigint NULL,
    [AccountHeadName] nvarchar(max) NULL,
    [Details] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Debit] decimal(18,2) NULL,
    [Credit] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[TblInOutAccount] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AccountCode] bigint NULL,
    [AccountName] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[TblInOutBook] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AccountCode] bigint NULL,
    [AccountName] nvarchar(max) NULL,
    [NamePerson] nvarchar(max) NULL,
    [Detail] nvarchar(max) NULL,
    [PayIn] decimal(18,2) NULL,
    [PayOut] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[TblProfile] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Navbar_Name] nvarchar(max) NULL,
    [Dashboard_Name] nvarchar(max) NULL,
    [Receipt_Name] nvarchar(max) NULL,
    [Address] nvarchar(max) NULL,
    [MobileNo] nvarchar(max) NULL,
    [Phone] nvarchar(max) NULL,
    [Details] nvarchar(max) NULL,
    [Software_Company] nvarchar(max) NULL,
    [Company_Contact] nvarchar(max) NULL,
    [Date] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[TblPurchaseItem] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Barcode] bigint NULL,
    [BatchNo] nvarchar(max) NULL,
    [Item] nvarchar(max) NULL,
    [Size] nvarchar(max) NULL,
    [Colour] nvarchar(max) NULL,
    [Unit] nvarchar(max) NULL,
    [CostRate] decimal(18,2) NULL,
    [SaleRate] decimal(18,2) NULL,
    [PackQty] decimal(18,2) NULL,
    [StockInHand] decimal(18,2) NULL,
    [Stock] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[TblReceipi] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SaleItemCode] int NULL,
    [SaleItem] nvarchar(max) NULL,
    [PurchaseItemCode] int NULL,
    [PurchaseItem] nvarchar(max) NULL,
    [PackQty] decimal(18,2) NULL,
    [Pack] decimal(18,2) NULL,
    [StockInHand] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[TblSaleItem] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Barcode] bigint NULL,
    [Item] nvarchar(max) NULL,
    [Size] nvarchar(max) NULL,
    [Colour] nvarchar(max) NULL,
    [Unit] nvarchar(max) NULL,
    [CostRate] decimal(18,2) NULL,
    [SaleRate] decimal(18,2) NULL,
    [PackQty] decimal(18,2) NULL,
    [StockInHand] decimal(18,2) NULL,
    [Stock] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[TblSaleItemAdjustment] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Barcode] int NULL,
    [Item] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [StockIn] decimal(18,2) NULL,
    [StockOut] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[TblStockAdjustment] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Barcode] int NULL,
    [BatchNo] nvarchar(max) NULL,
    [Item] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [StockIn] decimal(18,2) NULL,
    [StockOut] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[TblStockReport] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Barcode] bigint NULL,
    [BatchNo] nvarchar(max) NULL,
    [Item] nvarchar(max) NULL,
    [Size] nvarchar(max) NULL,
    [Colour] nvarchar(max) NULL,
    [Unit] nvarchar(max) NULL,
    [CostRate] decimal(18,2) NULL,
    [SaleRate] decimal(18,2) NULL,
    [PackQty] decimal(18,2) NULL,
    [Stock] decimal(18,2) NULL,
    [SoldStock] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[TblStockSoldReport] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Barcode] bigint NULL,
    [BatchNo] nvarchar(max) NULL,
    [Item] nvarchar(max) NULL,
    [Size] nvarchar(max) NULL,
    [Colour] nvarchar(max) NULL,
    [Unit] nvarchar(max) NULL,
    [CostRate] decimal(18,2) NULL,
    [SaleRate] decimal(18,2) NULL,
    [PackQty] decimal(18,2) NULL,
    [Stock] decimal(18,2) NULL,
    [SoldStock] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[Tbl_AccountsHead] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code] bigint NULL,
    [Name] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[Tbl_Customer] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CCode] bigint NULL,
    [CustomerName] nvarchar(max) NULL,
    [CompanyName] nvarchar(max) NULL,
    [Mobile] nvarchar(max) NULL,
    [Address] nvarchar(max) NULL,
    [Debit] decimal(18,2) NULL,
    [Credit] decimal(18,2) NULL,
    [Balance] decimal(18,2) NULL,
    [Date] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[Tbl_CustomerBook] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SaleID] bigint NULL,
    [CCode] bigint NULL,
    [Customer] nvarchar(max) NULL,
    [Company] nvarchar(max) NULL,
    [Narrations] nvarchar(max) NULL,
    [GatePass] nvarchar(max) NULL,
    [Debit] decimal(18,2) NULL,
    [Credit] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[Tbl_Payment] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Narration] nvarchar(max) NULL,
    [Status] int NULL,
    [Payment] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[Tbl_PurchaseInvoice] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [POID] bigint NULL,
    [VCode] bigint NULL,
    [VendorName] nvarchar(max) NULL,
    [Factory] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Contact] nvarchar(max) NULL,
    [ReceivedBy] nvarchar(max) NULL,
    [PayReceivedBy] nvarchar(max) NULL,
    [GatePass] nvarchar(max) NULL,
    [VehicleNo] nvarchar(max) NULL,
    [PurchaseAmt] decimal(18,2) NULL,
    [Discount] decimal(18,2) NULL,
    [TotalAmt] decimal(18,2) NULL,
    [Payment] decimal(18,2) NULL,
    [Date] datetime NULL,
    [DDate] datetime NULL,
    [CDate] nvarchar(max) NULL,
    [ITime] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[Tbl_PurchaseInvoiceItem] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [POID] bigint NULL,
    [Barcode] int NULL,
    [BatchNo] nvarchar(max) NULL,
    [Item] nvarchar(max) NULL,
    [Size] nvarchar(max) NULL,
    [Unit] nvarchar(max) NULL,
    [Rate] decimal(18,2) NULL,
    [SaleRate] decimal(18,2) NULL,
    [PackQty] decimal(18,2) NULL,
    [Qty] decimal(18,2) NULL,
    [Total] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[Tbl_Register] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Username] nvarchar(max) NULL,
    [Password] nvarchar(max) NULL,
    [CNIC] nvarchar(max) NULL,
    [Mobile] nvarchar(max) NULL,
    [Address] nvarchar(max) NULL,
    [Date] nvarchar(max) NULL,
    [Role] nvarchar(max) NULL,
    [Salary] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[Tbl_Rider] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RCode] bigint NULL,
    [Name] nvarchar(max) NULL,
    [Contact] nvarchar(max) NULL,
    [Address] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[Tbl_SaleInvoice] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SaleID] bigint NULL,
    [CCode] bigint NULL,
    [CustomerName] nvarchar(max) NULL,
    [Company] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Contact] nvarchar(max) NULL,
    [ReceivedBy] nvarchar(max) NULL,
    [PayReceivedBy] nvarchar(max) NULL,
    [GatePass] nvarchar(max) NULL,
    [VehicleNo] nvarchar(max) NULL,
    [CostAmt] decimal(18,2) NULL,
    [SaleAmt] decimal(18,2) NULL,
    [Discount] decimal(18,2) NULL,
    [TotalAmt] decimal(18,2) NULL,
    [Charges] decimal(18,2) NULL,
    [NetTotal] decimal(18,2) NULL,
    [Payment] decimal(18,2) NULL,
    [Date] datetime NULL,
    [DDate] datetime NULL,
    [ITime] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[Tbl_SaleInvoiceItem] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SaleID] bigint NULL,
    [Barcode] int NULL,
    [BatchNo] nvarchar(max) NULL,
    [Item] nvarchar(max) NULL,
    [Size] nvarchar(max) NULL,
    [Unit] nvarchar(max) NULL,
    [CostRate] decimal(18,2) NULL,
    [SaleRate] decimal(18,2) NULL,
    [Qty] decimal(18,2) NULL,
    [CostTotal] decimal(18,2) NULL,
    [SaleTotal] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[Tbl_SaleInvoiceItemMarbel] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SaleID] bigint NULL,
    [Barcode] int NULL,
    [Item] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [CostRate] decimal(18,2) NULL,
    [SaleRate] decimal(18,2) NULL,
    [AMeasure] nvarchar(max) NULL,
    [Measure] nvarchar(max) NULL,
    [AFeet] decimal(18,2) NULL,
    [Feet] decimal(18,2) NULL,
    [Pcs] decimal(18,2) NULL,
    [TotalAFeet] decimal(18,2) NULL,
    [TotalFeet] decimal(18,2) NULL,
    [DeliveredQty] decimal(18,2) NULL,
    [RemainingQty] decimal(18,2) NULL,
    [CostTotal] decimal(18,2) NULL,
    [SaleTotal] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[Tbl_SaleInvoiceItemMarbelLedger] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SaleID] bigint NULL,
    [Barcode] int NULL,
    [Item] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [AMeasure] nvarchar(max) NULL,
    [Measure] nvarchar(max) NULL,
    [Pcs] decimal(18,2) NULL,
    [DeliveredQty] decimal(18,2) NULL,
    [RemainingQty] decimal(18,2) NULL,
    [IssueQty] decimal(18,2) NULL
);
GO
CREATE TABLE [dbo].[Tbl_SaleInvoiceLedger] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [SaleID] bigint NULL,
    [CCode] bigint NULL,
    [CustomerName] nvarchar(max) NULL,
    [Company] nvarchar(max) NULL,
    [Name] nvarchar(max) NULL,
    [Contact] nvarchar(max) NULL,
    [ReceivedBy] nvarchar(max) NULL,
    [PayReceivedBy] nvarchar(max) NULL,
    [GatePass] nvarchar(max) NULL,
    [VehicleNo] nvarchar(max) NULL,
    [Total] decimal(18,2) NULL,
    [Paid] decimal(18,2) NULL,
    [Balance] decimal(18,2) NULL,
    [Payment] decimal(18,2) NULL,
    [NetBalance] decimal(18,2) NULL,
    [Date] datetime NULL,
    [ITime] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[Tbl_SaleReport] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Barcode] bigint NULL,
    [Item] nvarchar(max) NULL,
    [Size] nvarchar(max) NULL,
    [Unit] nvarchar(max) NULL,
    [CostRate] decimal(18,2) NULL,
    [SaleRate] decimal(18,2) NULL,
    [Qty] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
CREATE TABLE [dbo].[Tbl_Vendor] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [VCode] bigint NULL,
    [VendorName] nvarchar(max) NULL,
    [FactoryName] nvarchar(max) NULL,
    [Mobile] nvarchar(max) NULL,
    [Address] nvarchar(max) NULL,
    [Debit] decimal(18,2) NULL,
    [Credit] decimal(18,2) NULL,
    [Balance] decimal(18,2) NULL,
    [Date] nvarchar(max) NULL
);
GO
CREATE TABLE [dbo].[Tbl_VendorBook] (
    [Id] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [POID] bigint NULL,
    [VCode] bigint NULL,
    [VendorName] nvarchar(max) NULL,
    [Factory] nvarchar(max) NULL,
    [Narrations] nvarchar(max) NULL,
    [GatePass] nvarchar(max) NULL,
    [Debit] decimal(18,2) NULL,
    [Credit] decimal(18,2) NULL,
    [Date] datetime NULL
);
GO
