/*
 * Plain data holders for rendering and report output. ReportData gathers a report's header,
 * background key/value pairs, diagnosis lists and focused images, and each FocusedImage carries
 * the Elements found on it.
 */
using System;
using System.Collections.Generic;

namespace DORVITRO.Model
{
    public class RenderSetting
    {
        public string Path;
        public int ImageHeight;
    }

    public class ReportData
    {
        public int Page;
        public string Title;
        public string SubTitle;
        public string Code;
        public string DateTime;
        public List<InfoDic> Info;//三个背景信息，"标准化地点","标准化器材型号","数字病理扫描仪型号"
        public int XFieldNum;//横向视野数
        public int YFieldNum;//纵向视野数
        public int State;//患者状态
        /// <summary>
        /// Starts false for every new report.
        /// </summary>
        public bool IsSaved = false;
        public string Diagnosis;//诊断结论
        public string Id;
        public List<MicroDiagnosis> MicroSysList;//微观-系统
        public List<MicroDiagnosis> MicroMorpList;//微观-形态
        public List<MicroDiagnosis> OtherDiagnosisList;//其他微观

        public List<FocusedImage> FocusedImages;//聚焦图像集合
        public string Note;//异常情况说明
    }
    public class InfoDic
    {
        public string Key;
        public string Value;
    }
    public class MicroDiagnosis
    {
        public string Item;
        public string Result;
        public string Reference;
    }

    public class Element
    {
        public int Id;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public string Type;
        public double Score;

        /// <summary>
        /// X and Y are the top-left corner; with X 10, Y 20, Width 30 and Height 40, the
        /// rectangle's Right is 40 and its Bottom is 60.
        /// </summary>
        public System.Drawing.Rectangle ToRectangle()
        {
            return new System.Drawing.Rectangle(X, Y, Width, Height);
        }
    }

    public class FocusedImage
    {
        public string Image;

        public List<Element> Elements;
    }
}
