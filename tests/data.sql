INSERT INTO Goods VALUES ('G001','A',100), ('G002','B',59.9), ('G003','C',80), ('G004','D',40), ('G005','D',45), ('G009','Z',50);
INSERT INTO Customer VALUES ('C001'), ('C002');

-- 订单 SP01 定价, SP02 折扣; X1 作废, X2 未审核, X3 其他类型, X4 过期, X5 其他客户; SP03 星期, SP05 与 SP04 指定日期。
INSERT INTO SPromoEx VALUES ('SP01',7,'2026-01-01','2099-12-31',0,1), ('SP02',7,'2026-01-01','2099-12-31',0,1),
    ('X1',7,'2026-01-01','2099-12-31',1,1), ('X2',7,'2026-01-01','2099-12-31',0,0), ('X3',6,'2026-01-01','2099-12-31',0,1),
    ('X4',7,'2026-01-01','2026-06-30',0,1), ('X5',7,'2026-01-01','2099-12-31',0,1),
    ('SP03',7,'2026-06-01','2099-12-31',0,1), ('SP05',7,'2025-01-01','2099-12-31',0,1), ('SP04',7,'2026-01-01','2099-12-31',0,1),
    ('SP07',7,'2026-01-01','2099-12-31',0,1);
INSERT INTO SPromoExCustomer VALUES ('SP01','C001'), ('SP02','C001'), ('X1','C001'), ('X2','C001'), ('X3','C001'), ('X4','C001'), ('X5','C002'),
    ('SP03','C001'), ('SP05','C001'), ('SP04','C001');
INSERT INTO SPromoExProp VALUES ('SP01','VipNotDiscount','1'), ('SP02','VipNotIntegral','1'), ('SP01','RestoreDpPrice','1'), ('SP02','retailPrice','1');
INSERT INTO SPromoExGoodsCondition VALUES ('SP01',1,'Goods_No','G001'), ('SP02',1,'Brand','B'),
    ('X1',1,'Goods_No','G001'), ('X2',1,'Goods_No','G001'), ('X3',1,'Goods_No','G001'), ('X4',1,'Goods_No','G001'), ('X5',1,'Goods_No','G001'),
    ('SP03',1,'Brand','C'), ('SP05',1,'Brand','C'), ('SP04',1,'Brand','C'),
    ('SP06',1,'Brand','D'), ('SP06',1,'Goods_No','G004'), ('SP06',2,'Goods_No','G005');
INSERT INTO SPromoExSpType7 VALUES ('SP01',1,'G001',0,NULL,88), ('SP02',1,'',1,0.85,NULL),
    ('SP03',1,'',0,NULL,70), ('SP05',1,'',0,NULL,77), ('SP04',1,'',0,NULL,75);
INSERT INTO SPromoExWeek VALUES ('SP03',6), ('SP07',6);
INSERT INTO SPromoExMonth VALUES ('SP07',12);
INSERT INTO SPromoExDay VALUES ('SP07',12);
INSERT INTO SPromoExTime VALUES ('SP07','1900-01-01 09:00:00','1900-01-01 18:00:00');
