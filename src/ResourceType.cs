/*
 * Lists the launcher's font and image resources in groups: fonts, the form background, buttons
 * with three images each, pictures, and progress and text backgrounds.
 */
namespace RenroZo
{
    public enum ResourceType
    {
        None ,
        //staring font
        CustomFont09 ,
        CustomFont12 ,
        CustomFont14 ,
        CustomFont18 ,
        CustomFont24 ,
        CustomFont12_UnderLine ,

       // ending
        
        Image_Form_Background , //staring Image

        //Button
        Image_Btn_Shrink ,
        Image_Btn_Close ,

        Image_Btn_FileCheck_Dis ,
        Image_Btn_FileCheck_Nor ,
        Image_Btn_FileCheck_Hei ,

        Image_Btn_GameStart_Dis ,
        Image_Btn_GameStart_Nor ,
        Image_Btn_GameStart_Hei ,
        
        //Picture
        Image_Picture_Logo,

        Image_Picture_FaceBook,
        Image_Picture_Youtube ,

        Image_Picture_DummyBanner,

        Image_Progress_Background ,
        Image_Text_Background ,

        /// <summary>
        /// Max equals the count of every member before it, None included, so it can size arrays
        /// indexed by this enum.
        /// </summary>
        Max
    }
}
