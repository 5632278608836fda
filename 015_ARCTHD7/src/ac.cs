// Written for 015_ARCTHD7 from its caller FrmIn.xaml.cs (the print's discount rows): one group of detail
// lines, as the GroupBy there builds it (its largest stt_rec, its largest stt and its id_grp).
namespace ARCTHD7
{
    public class ac<T1, T2, T3>
    {
        public T1 stt_rec;
        public T2 stt;
        public T3 id_grp;

        public ac(T1 stt_rec, T2 stt, T3 id_grp)
        {
            this.stt_rec = stt_rec;
            this.stt = stt;
            this.id_grp = id_grp;
        }
    }
}
