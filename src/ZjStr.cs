namespace CallaFen
{
    /// <summary>
    /// The program's user-interface strings.
    /// </summary>
    public static class ZjStr
    {
        public const string str_Null = "无";
        public const string str_Eff_Suiji = "随机";
        // The transitions PlayItem draws between two pages.
        public const string str_Eff_Zuocachu = "从左擦除";
        public const string str_Eff_Shangcachu = "从上擦除";
        public const string str_Eff_Zuofeiru = "从左飞入";
        public const string str_Eff_Shangfeiru = "从上飞入";
        public const string str_Imgmode_Pingpu = "平铺";
        public const string str_LineW_1 = "1像素";
        public const string str_LineW_2 = "2像素";
        public const string str_LineW_3 = "3像素";
        // A font string: family, size in points, style, colour (see BindItem.GetFont).
        public const string str_Songti12 = "宋体,12,Regular,White";
        public const string str_FileFilter_Text = "文本文件";
        public const string str_pptEff_Custom = "自定义";
        // What a screen copy item copies (LspCopyBox.dictCBDestType).
        public const string str_CopyDest_Zhuomian = "桌面";
        public const string str_CopyDest_Chuangkou = "窗口";
        public const string str_CopyDest_LED = "LED";
    }
}
