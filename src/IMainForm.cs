/*
 * Callbacks a launcher form implements so the update logic can show status, progress and a banner,
 * toggle its buttons, and start, stop or query a timer.
 */
namespace RenroZo
{
    public interface IMainForm
    {
        #region method -------------------------------------- SetBannerImage
        void SetBannerImage(string url);
        #endregion

        void OnStatusCode( RobToDo.RunStatus status );
        void OnProgressData( int ncount , int mcount, string output);
        void OnBindButtonList(bool isBind);

        #region timer
        bool IsTimer();
        void OnStartTimer();
        void OnStopTimer();
        #endregion
    }
}
