-- Kingshop 数据库（SQLite）。时间列存 'yyyy-MM-dd HH:mm:ss' 文本。

CREATE TABLE KS2_Customer (
    KSCustomer_ID TEXT PRIMARY KEY,
    PlatformID INTEGER NOT NULL DEFAULT 0,
    PlatformCode TEXT NOT NULL DEFAULT '',
    ReturnWarehouse TEXT NOT NULL DEFAULT '',
    Customer_ID TEXT NOT NULL DEFAULT ''
);

-- KSCustomer_ID '' 为系统选项
CREATE TABLE KS2_Options (
    KSCustomer_ID TEXT NOT NULL DEFAULT '',
    Name TEXT NOT NULL,
    Data TEXT,
    PRIMARY KEY (KSCustomer_ID, Name)
);

-- Status：0 待配货，1 已配货，2 已发货，6 关闭；OperatorStatusID：1 客服端打开，0 关闭
CREATE TABLE KS2_RetailOrder (
    RetailOrderID TEXT PRIMARY KEY,
    KSCustomer_ID TEXT NOT NULL,
    PlatformID INTEGER NOT NULL DEFAULT 0,
    EOrderID TEXT NOT NULL,
    EOrderStatus TEXT NOT NULL DEFAULT '',
    OrderType TEXT NOT NULL DEFAULT '',
    StoreID TEXT NOT NULL DEFAULT '',
    OriginalStoreID TEXT NOT NULL DEFAULT '',
    IsMerge INTEGER NOT NULL DEFAULT 0,
    Status INTEGER NOT NULL DEFAULT 0,
    OperatorStatusID INTEGER NOT NULL DEFAULT 1,
    Warehouse_No TEXT NOT NULL DEFAULT '',
    SplitRetailOrderID TEXT NOT NULL DEFAULT '',
    DownloadTime TEXT,
    SortTime TEXT,
    -- 唯品会 JITX：改仓后的仓库，已反馈从仓
    VipWarehouse TEXT NOT NULL DEFAULT '',
    IsJitXConfirmed INTEGER NOT NULL DEFAULT 0,
    -- 奇门全链路最后推送的状态
    FullLinkStatus INTEGER NOT NULL DEFAULT -1,
    -- 抖店轨迹已回传（配货中 / 已签收）
    XiaoDian INTEGER NOT NULL DEFAULT 0,
    XiaoDianSigned INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE KS2_OnlineGoods (
    KSCustomer_ID TEXT NOT NULL,
    WebGoodsNum TEXT NOT NULL DEFAULT '',
    WebBarcodeNum TEXT NOT NULL,
    BarCode TEXT NOT NULL DEFAULT '',
    PRIMARY KEY (KSCustomer_ID, WebGoodsNum, WebBarcodeNum)
);

-- 套装条码 SuiteBarcode 由 Quantity 个 RelateBarcode 组成
CREATE TABLE KS2_Suite (
    SuiteBarcode TEXT NOT NULL,
    RelateBarcode TEXT NOT NULL,
    Quantity INTEGER NOT NULL DEFAULT 1
);

CREATE TABLE KS2_Stock (
    Warehouse_No TEXT NOT NULL,
    BarCode TEXT NOT NULL,
    Quantity INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (Warehouse_No, BarCode)
);

CREATE TABLE KS2_StockLog (
    KSCustomer_ID TEXT NOT NULL,
    WebBarcodeNum TEXT NOT NULL,
    BarCode TEXT NOT NULL,
    Quantity INTEGER NOT NULL,
    CreateTime TEXT NOT NULL
);

CREATE TABLE KS2_RetailOrderGoods (
    AutoID INTEGER PRIMARY KEY AUTOINCREMENT,
    RetailOrderID TEXT NOT NULL,
    EOrderID TEXT NOT NULL DEFAULT '',
    EOrderGoodsID TEXT NOT NULL DEFAULT '',
    BarCode TEXT NOT NULL DEFAULT '',
    Goods_No TEXT NOT NULL DEFAULT '',
    ColorID TEXT NOT NULL DEFAULT '',
    Long TEXT NOT NULL DEFAULT '',
    Size TEXT NOT NULL DEFAULT '',
    Quantity INTEGER NOT NULL DEFAULT 0,
    DiscountPrice NUMERIC NOT NULL DEFAULT 0,
    ReturnQuantity INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE KS2_OrderTraceLog (
    EOrderID TEXT NOT NULL,
    Status INTEGER NOT NULL,
    RecordTime TEXT NOT NULL
);

-- 第三方平台日志（用户查看订单时写入），IsUpload 已上传
CREATE TABLE KS2_SafeLog (
    KSCustomer_ID TEXT NOT NULL,
    PlatformID INTEGER NOT NULL,
    EOrderID TEXT NOT NULL DEFAULT '',
    Operation TEXT NOT NULL DEFAULT '',
    CreateTime TEXT NOT NULL,
    IsUpload INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE KS2_OnlineRefund (
    RefundId TEXT PRIMARY KEY,
    KSCustomer_ID TEXT NOT NULL,
    EOrderID TEXT NOT NULL DEFAULT '',
    EOrderGoodsID TEXT NOT NULL DEFAULT '',
    SkuId TEXT NOT NULL DEFAULT '',
    Barcode TEXT NOT NULL DEFAULT '',
    Numiid TEXT NOT NULL DEFAULT '',
    Num INTEGER NOT NULL DEFAULT 0,
    RefundFee NUMERIC NOT NULL DEFAULT 0,
    Reason TEXT NOT NULL DEFAULT '',
    ExpressNo TEXT NOT NULL DEFAULT '',
    CompanyName TEXT NOT NULL DEFAULT '',
    Goods_No TEXT NOT NULL DEFAULT '',
    ColorID TEXT NOT NULL DEFAULT '',
    Long TEXT NOT NULL DEFAULT '',
    Size TEXT NOT NULL DEFAULT '',
    StoreID TEXT NOT NULL DEFAULT '',
    Status TEXT NOT NULL DEFAULT '',
    -- 自动退货处理中的锁
    LockOrderID TEXT NOT NULL DEFAULT '',
    -- 已向品牌特卖报同时配送取消
    IsSendGoodsCancel INTEGER NOT NULL DEFAULT 0
);

-- 已生成退货的服务单明细
CREATE TABLE KS2_OnlineRefundLog (
    RefundId TEXT NOT NULL,
    RetailOrderID TEXT NOT NULL,
    AutoID TEXT NOT NULL,
    RenoticeID TEXT NOT NULL DEFAULT '',
    Num INTEGER NOT NULL,
    CreateTime TEXT NOT NULL
);

-- 退货通知单
CREATE TABLE KS2_Renotice (
    RenoticeID TEXT PRIMARY KEY,
    RetailOrderID TEXT NOT NULL,
    Warehouse_No TEXT NOT NULL,
    Customer_ID TEXT NOT NULL DEFAULT '',
    ReturnLogisticsName TEXT NOT NULL DEFAULT '',
    ReturnExpressNo TEXT NOT NULL DEFAULT '',
    CreateUser TEXT NOT NULL,
    CreateTime TEXT NOT NULL
);

CREATE TABLE KS2_RenoticeGoods (
    RenoticeID TEXT NOT NULL,
    AutoID INTEGER NOT NULL,
    RefundId TEXT NOT NULL DEFAULT '',
    BarCode TEXT NOT NULL DEFAULT '',
    Goods_No TEXT NOT NULL DEFAULT '',
    ColorID TEXT NOT NULL DEFAULT '',
    Long TEXT NOT NULL DEFAULT '',
    Size TEXT NOT NULL DEFAULT '',
    Quantity INTEGER NOT NULL,
    DiscountPrice NUMERIC NOT NULL DEFAULT 0,
    Explain TEXT NOT NULL DEFAULT ''
);

-- 门店：总店退回店铺仓库，其它退到绑定的库存 StockID
CREATE TABLE KS2_Store (
    KSCustomer_ID TEXT NOT NULL,
    ShopID TEXT NOT NULL,
    IsHeadStore INTEGER NOT NULL DEFAULT 0,
    StockID TEXT,
    Type INTEGER NOT NULL DEFAULT 0
);

-- 连锁销售门店
CREATE TABLE KS2_RetailChainShop (
    KSCustomer_ID TEXT NOT NULL,
    ShopNo TEXT NOT NULL,
    Customer_ID TEXT NOT NULL DEFAULT ''
);

-- 品牌特卖退款通知
CREATE TABLE KS2_AgIntentRefund (
    RefundId TEXT PRIMARY KEY,
    KSCustomer_ID TEXT NOT NULL,
    EOrderID TEXT NOT NULL,
    Reason TEXT NOT NULL DEFAULT '',
    CreateTime TEXT NOT NULL
);

CREATE TABLE KS2_RetailOrderRemarkLog (
    RetailOrderID TEXT NOT NULL,
    Remark TEXT NOT NULL,
    UserNo TEXT NOT NULL,
    Type INTEGER NOT NULL,
    CreateTime TEXT NOT NULL
);
