/*
 * Gives the program one shared holder for two receipt printers. The first call to GetInstance
 * builds the holder, and its private constructor creates a BizPrinter for each fixed printer name.
 * Callers then reach each printer through Printer1 or Printer2, or through the matching public
 * field.
 */
using System;

namespace Ixnenor.NORMELOR.MilaTor
{
    //=============================================================================
    // 機　能　説　明 : デュアルプリンタ用 クラス
    //                   OPOSプリンタをラップし、レシートプリンタ２台の情報を管理、送受信を行う
    //=============================================================================
    public class BizDualPrinter
    {
        //ログ取得用
        private LogManager _logManager;

        /// <summary>
        /// Each name goes to its own BizPrinter constructor, so this is the only place where the
        /// two printer objects differ.
        /// </summary>
        private const string PRINTER1_NAME = "IxnenorPOSPrinter1";
        private const string PRINTER2_NAME = "IxnenorPOSPrinter2";

        /// <summary> 単一インスタンス管理用 </summary>
        private static BizDualPrinter instance;

        //================================================================
        /// <summary>
        /// １台目プリンタ操作クラスオブジェクトを取得する
        /// </summary>
        public BizPrinter Printer1
        {
            // This is the same object as the public field _printer1. It is set in the constructor,
            // so it is non-null after GetInstance unless a caller reassigns the field.
            get { return _printer1; }
        }

        /// <summary>
        /// ２台目プリンタ操作クラスオブジェクトを取得する
        /// </summary>
        public BizPrinter Printer2
        {
            get { return _printer2; }
        }

        //================================================================
        /// <summary>
        /// このデュアルプリンタクラスのインスタンスを取得する
        /// </summary>
        /// <returns>デュアルプリンタクラスのインスタンス</returns>
        public static BizDualPrinter GetInstance()
        {
            // The first call builds the instance and both printers. Every later call returns that
            // same object.
            if (instance == null)
            {
                instance = new BizDualPrinter();
            }

            return instance;
        }

        //-----------------------------------------------------------------------------
        // メンバ変数.
        //-----------------------------------------------------------------------------
        /// <summary> OPOS版数 </summary>
        private String _sysInfo = "";
        /// <summary> LOG機能付きの場合TRUE </summary>
        private bool _logEnable = false;

        /// <summary> 1台目プリンタオブジェクト。</summary>
        public BizPrinter _printer1 = null;
        /// <summary> 2台目プリンタオブジェクト</summary>
        public BizPrinter _printer2 = null;


        //================================================================
        // 機　能 : コンストラクタ.
        // 戻り値 : なし
        //================================================================
        /// <summary> デュアルプリンタ操作クラス </summary>
        private BizDualPrinter()
        {
            _sysInfo = "";

            _logEnable = true;
            _logManager = LogManager.GetInstance();

            /*プリンタ個々のオブジェクトを作成。プリンタ名を適切に渡す*/
            this._printer1 = new BizPrinter(PRINTER1_NAME);
            // Printer2 is created after Printer1, so both exist before GetInstance hands out the
            // instance.
            this._printer2 = new BizPrinter(PRINTER2_NAME);
        }
    }

}
