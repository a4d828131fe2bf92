/*
 * Value type holding one product's descriptive, pricing and labeling data, all set once by the
 * constructor and exposed through read-only properties. Weight and unit price are doubles; every
 * other field, dates and department number included, is kept as text.
 */
namespace Ixnenor.NORMELOR.MilaTor
{
    //产品
    public struct Product
    {
        /// <summary>
        /// Each parameter is stored in its field with no checks, so nulls and empty strings are
        /// kept as given; a Product created without this constructor has null strings and zero
        /// numbers. As a struct, assigning a Product copies all thirteen fields, and since none can
        /// change afterwards, copies stay equal.
        /// </summary>
        public Product(string product_code, string product_name, string product_short_name, string barcode, string dept_no, string nUnit, string spec, string prod_addres, string supplier_code, double weight, double price, string store_name, string package_date)
        {
            this._code = product_code;
            this._name = product_name;
            this._sName = product_short_name;
            this._barcode = barcode;
            this._depNo = dept_no;
            this._nUnit = nUnit;
            this._spec = spec;
            this._prodAdr = prod_addres;
            this._supCode = supplier_code;
            // Weight and price are stored as passed, with no unit or rounding applied.
            this._weight = weight;
            this._unitPrice = price;
            this._storeName = store_name;
            // The package date is kept as a string, so its format is whatever the caller supplies.
            this._packageDate = package_date;
        }
        //产品代码
        public string ProdCode
        {
            get
            {
                return this._code;
            }
        }
        /// 产品名称
        public string ProdName
        {
            get
            {
                return this._name;
            }
        }
        ///产品名称简称
        public string ShortName
        {
            get
            {
                return this._sName;
            }
        }
        ///条码
        public string BarCode
        {
            get
            {
                return this._barcode;
            }
        }
        //部门编号
        public string DepNo
        {
            get
            {
                return this._depNo;
            }
        }
        //单位
        public string nUnit
        {
            get
            {
                return _nUnit;
            }
        }
        //规格
        public string Spec
        {
            get
            {
                return this._spec;
            }
        }

        //产地
        public string ProdAdr
        {
            get
            {
                return this._prodAdr;
            }
        }
        //供应商编号
        public string SupCode
        {
            get
            {
                return this._supCode;
            }
        }
        //重量
        public double Weight
        {
            get
            {
                return this._weight;
            }
        }
        //单价
        public double UnitPrice
        {
            get
            {
                return this._unitPrice;
            }
        }
        //店内码、进货日期
        public string StoreName
        {
            get
            {
                return this._storeName;
            }
        }

        //包装日期
        public string PackageDate
        {
            get
            {
                return this._packageDate;
            }
        }
        //产品代码
        private string _code;
        //产品名称
        private string _name;
        //产品简称
        private string _sName;
        //条码
        private string _barcode;
        //部门编号
        private string _depNo;
        //单位
        private string _nUnit;
        //规格
        private string _spec;
        //产地
        private string _prodAdr;
        //供应商编号
        private string _supCode;
        //重量
        private double _weight;
        //单价
        private double _unitPrice;
        //店内码、进货日期
        private string _storeName;
        //包装日期
        private string _packageDate;
    }
}
